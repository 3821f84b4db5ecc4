/*
 * Lets the user pick a concrete expression class for a slot typed by a base expression interface,
 * then shows an editor for the chosen instance in the flow panel. Edit stores the base type and
 * field container, clears the per-type cache and assigns Value; the Value setter rebuilds the type
 * list, selects the matching entry and runs the selection handler, which reuses or creates an
 * instance and passes it to SetValueField. The Value getter adapts the stored expression to the
 * base type by wrapping it in CastImplicit or Wrapper. Edit must run before Value is read or set,
 * since both use _baseType.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using MisaZo.Interfaces;
using MisaZo.Types;
using MisaZo.Types.Expression;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Events;
using System.Collections.Generic;
using MisaZo.Helpers;
using System.Reflection;
using MisaZo.Win.Forms.Types;
using MisaZo.Win.Forms.ExpressionEditors;
using MisaZo.Win.Forms.PrimitiveValueTypes;
using MisaZo.Win.Helpers;

namespace MisaZo.Win.Forms.Controls
{
    public partial class ExpressionFullUC : UserControl, IExpressionControl, IAutoSizingControl
    {
        private IExpression _value;
        /// <summary>
        /// Keeps one instance per concrete type, so switching cbType away and back restores the
        /// earlier instance with its edits; Edit clears it.
        /// </summary>
        private readonly Dictionary<Type, IExpression> _valuesByType = new Dictionary<Type, IExpression>();
        private Type _baseType;
        private ExpressionFieldUC _fieldContainer;
        /// <summary>
        /// ValueChanged goes through this joiner: SetValueField calls Raise, and Edit runs the
        /// Value assignment inside Update.
        /// </summary>
        private readonly EventJoiner _valueChangedEventJoiner;

        private bool _advanced;

        #region Event args params
        #region NeedExpressionTypeString
        public event EventHandler<ParameterNeedValueEventArgs<Type, string>> NeedExpressionTypeString;
        #endregion
        #endregion

        #region Events
        public event EventHandler ValueChanged;
        public event EventHandler<ExpressionGenericEventArgs> GenericEvent;
        public event EventHandler<NestedEventArgs> NestedEvent;
        #endregion

        public ExpressionFullUC()
        {
            InitializeComponent();
            Manager = ExpressionEditorManager.Default;
            _valueChangedEventJoiner = new EventJoiner(() => OnValueChanged(EventArgs.Empty));
            // cbConvertType is bound with ValueMember "Type", so GetSelectedValue later yields a
            // Type.
            cbConvertType.AddItemRange(PrimitiveValueTypeManager.Default.TypeCreators.Select(c => c()));
        }

        #region Properties
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExpressionEditorManager Manager { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public INestedControl OwnerNestedControl => this.GetAscendant<IExpressionControl>();

        [DefaultValue(false)]
        public bool ShowFieldProperties { get; set; }
        #region AutoSizeY
        private AutoSizeMode? _autoSizeY;
        [DefaultValue(null)]
        public AutoSizeMode? AutoSizeY
        {
            get => _autoSizeY;
            set => this.SetAutoSizeY(ref _autoSizeY, value);
        }
        #endregion
        #region AutoSize
        public override bool AutoSize
        {
            get => base.AutoSize;
            set => this.SetAutoSize(() => base.AutoSize = value, value);
        }
        #endregion
        #region Value
        public IExpression Value
        {
            get
            {
                // An expression that does not fit the base type is returned adapted: as the
                // CastImplicit operand when Cast is checked, otherwise inside a Wrapper.
                if (_value != null && !_baseType.IsAssignableFrom(_value.GetType()))
                {
                    if (ckbCast.Checked)
                    {
                        var cast = CreateCastImplicit();
                        cast.Operand = (IExpression<object>)_value;
                        return cast;
                    }
                    return new Wrapper(_value);
                }
                return _value;
            }
            protected set
            {
                // Handlers are detached so the checkbox and combo changes below rebuild or create
                // nothing; they are reattached and the selection handler is run once at the end.
                cbType.SelectedIndexChanged -= cbType_SelectedIndexChanged;
                ckbCast.CheckedChanged -= ckbCast_CheckedChanged;
                ckbCast.Checked = value != null && typeof(CastImplicit<>).IsGenericDefinitionOf(value.GetType());
                ckbCast.CheckedChanged += ckbCast_CheckedChanged;
                // Must follow the checkbox update, since UpdateTypes reads ckbCast.Checked.
                UpdateTypes();
                // Strips the Wrapper or CastImplicit so the combo selects the inner expression's
                // own type; the getter adds the adapter back.
                if (value is Wrapper wrapper)
                    value = wrapper.Value;
                else if (value != null)
                    if (typeof(CastImplicit<>).IsGenericDefinitionOf(value.GetType()))
                        value = ((IUnary<object>)value).Operand;

                if (value != null)
                {
                    // Seeding the cache makes the selection handler pick up this exact instance
                    // instead of creating a new one.
                    _valuesByType[value.GetType()] = value;
                    // With an object base type, every Convert<T> shares the single Convert<object>
                    // entry and T is chosen in cbConvertType; for example Convert<int> selects
                    // Convert<object> plus int.
                    if (_baseType == typeof(IExpression<object>) && typeof(Convert<>).IsGenericDefinitionOf(value.GetType()))
                    {
                        cbType.SetSelectedItem(typeof(Convert<object>));
                        cbConvertType.SetSelectedValue(value.GetType().GetGenericArguments()[0]);
                    }
                    else
                        cbType.SetSelectedItem(value.GetType());
                }
                else
                    cbType.SetSelectedItem(typeof(void));

                cbType.SelectedIndexChanged += cbType_SelectedIndexChanged;
                // Called directly with null arguments so the selection logic runs once with the
                // handlers attached.
                cbType_SelectedIndexChanged(null, null);
            }
        }
        #endregion
        #region Advanced

        public bool Advanced
        {
            get => _advanced; 
            set
            {
                _advanced = value;
                // Edit also sets panel visibility directly, without changing _advanced.
                SetAdvancedVisibility(_advanced);
            }
        }
        #endregion
        #endregion

        #region Public
        public void Edit(Type baseType, IExpression value, ExpressionFieldUC fieldContainer)
        {
            _baseType = baseType;
            _fieldContainer = fieldContainer;

            #region ckbCast
            // baseType must be generic with at least one argument. The Cast option is hidden when
            // that argument is object.
            ckbCast.Visible = _baseType.GetGenericArguments()[0] != typeof(object);
            #endregion
            #region Visibility
            // The type panel starts visible only for an empty slot.
            SetAdvancedVisibility(value == null);
            #endregion

            _valuesByType.Clear();
            _valueChangedEventJoiner.Update(() => Value = value, true);
        }
        #endregion

        #region Private
        private string GetTypeText(Type type)
        {
            var needValueEventArgs = new ParameterNeedValueEventArgs<Type, string>(type);
            // Ancestors are asked first through the event; the name rules below apply only when
            // none handles it.
            this.RaiseEventUpTree(nameof(NeedExpressionTypeString), needValueEventArgs);
            if (!needValueEventArgs.Handled)
            {
                if (type == typeof(void))
                    needValueEventArgs.Value = "(none)";
                else if (type.IsGenericType)
                {
                    // Closed types are named by their definition, e.g. Iif<int> gives
                    // "Conditional" and Convert<object> gives "Convert" after cutting at the
                    // backtick.
                    type = type.GetGenericTypeDefinition();
                    if (type == typeof(Literal<>))
                        needValueEventArgs.Value = "Literal value";
                    else if (type == typeof(Iif<>))
                        needValueEventArgs.Value = "Conditional";
                    else 
                        needValueEventArgs.Value = type.Name.Substring(0, type.Name.IndexOf("`"));
                }
                else
                    needValueEventArgs.Value = type.Name;
            }
            return needValueEventArgs.Value;
        }
        private void SetValueField(IExpression value)
        {
            _value = value;
            // Raised before the editor controls are rebuilt.
            _valueChangedEventJoiner.Raise();
            flp.Controls.Clear();
            if (_value != null)
            {
                // The first editor whose CanEdit accepts the type fills flp; if none does, flp
                // stays empty.
                foreach (IExpressionEditor chooser in Manager.Editors)
                    if (chooser.CanEdit(_value.GetType()))
                    {
                        chooser.EditFull(_value, this, _fieldContainer, ShowFieldProperties);
                        break;
                    }
            }
        }
        private void SetAdvancedVisibility(bool visible)
        {
            pnlAdvanced.Visible = visible;
            // Placing flp below the panel also drives the Height update in flp_SizeChanged.
            flp.Top = visible ? pnlAdvanced.Height : 0;
        }
        private void UpdateTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            IEnumerable<Type> types;
            // With Cast checked any IExpression<object> class is offered, because the getter wraps
            // it in CastImplicit.
            if (ckbCast.Checked)
                types = typeof(IExpression<object>).GetImplementingClasses(assemblies);
            else
            {
                types = _baseType.GetImplementingClasses(assemblies);
                // An object base type also accepts non-generic IExpression classes; Wrapper is
                // excluded since the getter adds it itself.
                if (_baseType == typeof(IExpression<object>))
                    types = types
                        .Union(typeof(IExpression).GetImplementingClasses(assemblies).Where(t => !t.IsGenericType))
                        .Where(t => t != typeof(Wrapper));
            }

            // Casts are expressed through the checkbox, never as a listed type.
            types = types
                .Where(t => !typeof(CastImplicit<>).IsGenericDefinitionOf(t));
            cbType.Items.Clear();
            // typeof(void) is the "(none)" entry and always sits at index 0, ahead of the sorted
            // types.
            cbType.AddItem(typeof(void));
            cbType.AddItemRange(types
                .Select(t => new { Type = t, Text = GetTypeText(t) })
                .OrderBy(x => x.Text)
                .Select(x => x.Type)
                .ToArray());
        }
        private IUnary<object> CreateCastImplicit()
        {
            // Closed over the base type's arguments, e.g. IExpression<int> gives
            // CastImplicit<int>.
            return (IUnary<object>)NewObjectHelper.Create(typeof(CastImplicit<>).MakeGenericType(_baseType.GetGenericArguments()));
        }
        #endregion

        #region Control events
        private void cbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            var type = (Type)cbType.GetSelectedItem();
            if (type == typeof(Convert<object>))
            {
                // Narrowed so cbConvertType fits beside it at x 220.
                cbType.Width = 66;
                cbConvertType.Visible = true;
                // Setting index 0 raises the convert handler itself; if an index is already set
                // nothing changes, so the handler is called by hand.
                if (cbConvertType.SelectedIndex == -1)
                    cbConvertType.SelectedIndex = 0;
                else
                    cbConvertType_SelectedIndexChanged(null, null);
            }
            else
            {
                cbType.Width = 153;
                cbConvertType.Visible = false;
            }

            // A null type means no item is selected.
            if (type == typeof(void) || type == null)
                SetValueField(null);
            else if (type != typeof(Convert<object>))
            {
                // An empty cache means the user has just made the first pick for an empty slot, so
                // the type panel is hidden.
                if (_valuesByType.Count == 0)
                    SetAdvancedVisibility(false);
                SetValueField(_valuesByType.GetByKeyOrAdd(type, () => (IExpression)NewObjectHelper.Create(type)));
            }
        }
        private void cbConvertType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbConvertType.SelectedIndex == -1)
                SetValueField(null);
            else
            {
                var convertType = (Type)cbConvertType.GetSelectedValue();
                // For example int selected gives Convert<int>, cached like any other type.
                var type = typeof(Convert<>).MakeGenericType(convertType);
                SetValueField(_valuesByType.GetByKeyOrAdd(type, () => (IExpression)NewObjectHelper.Create(type)));
            }
        }
        private void cbType_ItemTextNeeded(object sender, ItemTextEventArgs e)
        {
            var type = (Type)e.Item;
            e.Text = GetTypeText(type);
        }
        private void flp_SizeChanged(object sender, EventArgs e)
        {
            // The control's height follows the bottom edge of flp.
            Height = flp.Top + flp.Height;
        }
        private void btnCopy_Click(object sender, EventArgs e)
        {
            // Copies the stored expression, not the adapted form the Value getter returns.
            ClipboardHelper.SetData<object>("AnyObject", _value);
        }
        private void btnPaste_Click(object sender, EventArgs e)
        {
            var obj = ClipboardHelper.GetData<object>("AnyObject");
            if (obj is IExpression expression)
            {
                // For base IExpression<int>, an IExpression<object> from the clipboard becomes
                // CastImplicit<int> around it; for an object base type a non-fitting expression
                // goes into a Wrapper.
                if (!_baseType.IsAssignableFrom(obj.GetType()))
                {
                    if (_baseType.GetGenericArguments()[0] != typeof(object) && obj is IExpression<object>)
                    {
                        var cast = CreateCastImplicit();
                        cast.Operand = (IExpression<object>)expression;
                        expression = cast;
                    }
                    else if (_baseType.GetGenericArguments()[0] == typeof(object) && !_baseType.IsAssignableFrom(expression.GetType()))
                    {
                        var wrapper = new Wrapper(expression);
                        expression = wrapper;
                    }
                }
                // The setter strips the adapter again and sets the Cast checkbox from it.
                Value = expression;
            }
        }
        #endregion

        protected virtual void OnNeedExpressionTypeString(ParameterNeedValueEventArgs<Type, string> e)
        {
            NeedExpressionTypeString?.Invoke(this, e);
        }

        protected internal virtual void OnValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }
        protected internal virtual void OnGenericEvent(ExpressionGenericEventArgs e)
        {
            GenericEvent?.Invoke(this, e);
        }
        protected virtual void OnNestedEvent(NestedEventArgs e)
        {
            NestedEvent?.Invoke(this, e);
        }

        private void ckbCast_CheckedChanged(object sender, EventArgs e)
        {
            UpdateTypes();
            // Index 0 is "(none)", so toggling Cast clears the current choice.
            cbType.SelectedIndex = 0;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            this.OnLayout(() => base.OnLayout(e));
        }
    }
}
