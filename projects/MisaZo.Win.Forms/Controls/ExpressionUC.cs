/*
 * Wraps an expression editor that shows a compact single-line field and can open a fuller editor
 * for the same expression, in normal or advanced mode, from a three-button toggle strip. Edit
 * stores the base type and value and loads them into the field. ShowFull builds the full editor on
 * first use, inside a container from a NeedFullContainer handler or else a new modal
 * EditPropertyForm, and later calls only re-show it. Changes made in the full editor are copied
 * back into the field and reported through ValueChanged. HideAdvanced detaches the full editor so
 * that the next ShowFull builds it again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MisaZo.Events;
using MisaZo.Types.Expression;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.ExpressionEditors;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.Controls
{
    public partial class ExpressionUC : UserControl, IExpressionControl, INestedControl
    {
        /// <summary>
        /// The expression last given to Edit or produced by the full editor; ShowFull passes it to
        /// a newly built full editor. Edits made only in the field do not update it.
        /// </summary>
        IExpression _value;
        Type _baseType;
        #region ExpressionFullUC attach / detach

        /// <summary>
        /// Non-null while a full editor is attached; ShowFull uses it to choose between building
        /// and re-showing, and HideAdvanced clears it.
        /// </summary>
        ExpressionFullUC _expressionFullUC;
        /// <summary>
        /// Set only when ShowFull had to create its own dialog because no handler supplied a
        /// container; stays null when a host container is used.
        /// </summary>
        EditPropertyForm _fullForm;

        #endregion

        #region Construction

        public ExpressionUC()
        {
            InitializeComponent();
            this.Manager = ExpressionEditorManager.Default;
        }

        #endregion

        #region Events

        /// <summary>
        /// Сообщает о необходимости текстового представления типа выражения.
        /// </summary>
        public event EventHandler<ParameterNeedValueEventArgs<Type, string>> NeedExpressionTypeString;

        /// <summary>
        /// Сообщает об изменении выражения.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Сообщает о необходимости контейнера для подробного вида.
        /// </summary>
        public event EventHandler<NeedFullContainerEventArgs> NeedFullContainer;

        public event EventHandler<ExpressionGenericEventArgs> GenericEvent;

        public event EventHandler<NestedEventArgs> NestedEvent;

        #endregion

        #region Properties

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExpressionEditorManager Manager { get; set; }

        #region Browsable(false)

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public INestedControl OwnerNestedControl => this.GetAscendant<IExpressionControl>();

        #endregion

        [DefaultValue(false)]
        public bool ShowFieldProperties { get; set; }

        /// <summary>
        /// Reads straight from the field editor, so it reflects edits typed there as well as values
        /// copied back from the full editor.
        /// </summary>
        public object Value => fieldUC.Value;

        [DefaultValue(true)]
        public bool ToggleVisible
        {
            get => pnlToggle.Visible;
            set => pnlToggle.Visible = value;
        }

        #endregion

        #region Methods

        public void Edit(Type baseType, IExpression value)
        {
            _baseType = baseType;
            this._value = value;
            fieldUC.Value = value;
        }

        public void ShowFull(bool advanced)
        {
            if (_expressionFullUC == null)
            {
                NeedFullContainerEventArgs ea = new NeedFullContainerEventArgs();
                this.OnNeedFullContainer(ea);
                // With no handler, or one that leaves Handled false, a fallback dialog is built:
                // the panel fills the form's client area less 40 pixels of height, and the
                // container's Load shows the form modally.
                if (ea.Handled == false)
                {
                    var form = new EditPropertyForm();
                    _fullForm = form;
                    var container = new PanelEx() { Location = new Point(0, 0), Size = new Size(form.ClientSize.Width, form.ClientSize.Height - 40) };
                    form.Controls.Add(container);
                    ea.Value = new ExpressionFullContainer(container, () => form.ShowDialog());
                }
                // The container stays hidden while the pooled editor is added and configured, and
                // is made visible just before Load runs.
                ea.Value.Container.Visible = false;

                _expressionFullUC = ControlPool<ExpressionFullUC>.Default.AddTo(ea.Value.Container);
                this._expressionFullUC.Dock = DockStyle.Fill;
                this._expressionFullUC.ShowFieldProperties = this.ShowFieldProperties;
                this._expressionFullUC.ValueChanged += expressionFullUC_ValueChanged;
                this._expressionFullUC.GenericEvent += expressionFullUC_GenericEvent;
                // When the editor is removed from its container, this handler unsubscribes both
                // events and calls the container's Save, if any.
                this._expressionFullUC.AttachRemoveHandler(() =>
                {
                    _expressionFullUC.ValueChanged -= expressionFullUC_ValueChanged;
                    _expressionFullUC.GenericEvent -= expressionFullUC_GenericEvent;
                    ea.Value.Save?.Invoke();
                });
                this._expressionFullUC.Edit(_baseType, _value, fieldUC);
                this._expressionFullUC.Advanced = advanced;
                this._expressionFullUC.Parent.Visible = true;
                // For the fallback dialog this blocks inside ShowDialog until the user closes the
                // form.
                ea.Value.Load?.Invoke();
            }
            else
            {
                // Already built: the editor is reused, and if it lives in the fallback dialog and
                // that dialog is closed, the dialog is shown again in the requested mode.
                this._expressionFullUC.Parent.Visible = false;
                if (_fullForm != null && !_fullForm.Visible)
                {
                    this._expressionFullUC.Advanced = advanced;
                    this._expressionFullUC.Parent.Visible = true;
                    _fullForm.ShowDialog();
                }
            }
            // Reapplied after both branches so that a repeated click switches an open editor
            // between normal and advanced mode.
            this._expressionFullUC.Advanced = advanced;
            this._expressionFullUC.Parent.Visible = true;
            this._expressionFullUC.PerformLayout();
        }

        public void HideAdvanced()
        {
            if (_expressionFullUC != null)
            {
                var parent = _expressionFullUC.Parent;
                if (parent != null)
                    parent.Controls.Remove(_expressionFullUC);
                // Both references are cleared so the next ShowFull asks for a container again and
                // builds a fresh editor.
                _expressionFullUC = null;
                _fullForm = null;
            }
        }

        void expressionFullUC_ValueChanged(object sender, EventArgs e)
        {
            var fullUC = (ExpressionFullUC)sender;
            // The full editor's value becomes both the stored value and the field's value, and
            // then listeners are told through ValueChanged.
            this._value = fullUC.Value;
            this.fieldUC.Value = fullUC.Value;
            this.OnValueChanged(EventArgs.Empty);
        }

        void expressionFullUC_GenericEvent(object sender, ExpressionGenericEventArgs e)
        {
            this.OnGenericEvent(e);
        }

        void fieldUC_ValueChanged(object sender, EventArgs e)
        {
            this.OnValueChanged(EventArgs.Empty);
        }

        #endregion

        #region Event generators

        /// <summary>
        /// Each raiser copies the delegate to a local first, so a handler removed between the null
        /// check and the call cannot cause a null reference.
        /// </summary>
        protected virtual void OnNeedExpressionTypeString(ParameterNeedValueEventArgs<Type, string> e)
        {
            var handler = this.NeedExpressionTypeString;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            var handler = this.ValueChanged;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnNeedFullContainer(NeedFullContainerEventArgs e)
        {
            var handler = this.NeedFullContainer;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnGenericEvent(ExpressionGenericEventArgs e)
        {
            var handler = this.GenericEvent;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnNestedEvent(NestedEventArgs e)
        {
            var handler = this.NestedEvent;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Handlers

        /// <summary>
        /// The field button drops the full editor; the other two buttons open or re-show it in
        /// normal or advanced mode.
        /// </summary>
        private void btnViewField_Click(object sender, EventArgs e)
        {
            this.HideAdvanced();
        }

        private void btnViewFull_Click(object sender, EventArgs e)
        {
            this.ShowFull(false);
        }

        private void btnViewAdvanced_Click(object sender, EventArgs e)
        {
            this.ShowFull(true);
        }

        #endregion
    }
}
