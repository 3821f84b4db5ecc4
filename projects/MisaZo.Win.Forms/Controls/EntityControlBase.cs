namespace MisaZo.Win.Forms.Controls;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MisaZo.Types;
using MisaZo.Win.Forms.Interfaces;

/// <summary>
/// A base class for custom entity controls.
/// </summary>
/// <typeparam name="TValue">The type of entity being controlled by this control.</typeparam>
public abstract class EntityControlBase<TValue> : Control, IEntityControl<TValue>
    {
    private TValue _tempValue;
    protected readonly EventJoiner _valueChangedEventJoiner;
    
    /// <inheritdoc/>
    public event EventHandler ValueChanged;

    protected abstract bool ChildCreated { get; }
    protected abstract void ConfigureChild();
    protected abstract TValue GetValue();
    protected abstract void SetValue(TValue value);

    private bool _setValueOnCreate = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityControlBase{TValue}"/> class.
    /// </summary>
    public EntityControlBase()
        {
        this._valueChangedEventJoiner = new EventJoiner(() => this.OnValueChanged(EventArgs.Empty));
        }

    /// <inheritdoc/>
    [Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
    public virtual TValue Value
        {
        // Until the child exists, Value reads and writes a buffered copy.
        get
            {
            if (ChildCreated)
                return this.GetValue();
            else
                return _tempValue;
            }
        set
            {
            if (ChildCreated)
                {
                SetValue(value);
                }
            else
                {
                _tempValue = value;
                // Marks that a value was set explicitly, so an untouched default is not pushed
                // onto the child.
                _setValueOnCreate = true;
                }
            }
        }

    /// <inheritdoc/>
    protected override void OnCreateControl()
        {
        base.OnCreateControl();

        // The child is configured before the buffered value is applied, so it is already in
        // Controls when SetValue runs.
        ConfigureChild();

        if (_setValueOnCreate)
            this._valueChangedEventJoiner.Update(() => this.SetValue(_tempValue), true);
        }


    private void OnValueChanged(EventArgs e)
        {
        if (this.ValueChanged != null)
            ValueChanged(this, e);
        }
    }

/// <summary>
/// A base class for custom entity controls.
/// </summary>
/// <typeparam name="TValue">The type of entity being controlled by this control.</typeparam>
/// <typeparam name="C">The type of the child control.</typeparam>
public abstract class EntityControlBase<TValue, C> : EntityControlBase<TValue>
    where C : Control, new()
    {
    private readonly C _child;

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityControlBase{TValue, C}"/> class.
    /// </summary>
    public EntityControlBase()
        {
        // The new() constraint lets the base build the child without a subclass factory.
        this._child = new C();
        }

    /// <summary>
    /// Gets the child control.
    /// </summary>
    public C Child
        {
        get { return _child; }
        }

    protected override bool ChildCreated
        {
        get { return this.Child.Created; }
        }

    /// <inheritdoc/>
    protected override void ConfigureChild()
        {
        Controls.Add(this.Child);
        this.Child.Location = new Point(0, 0);

        ResizeChild();
        }

    /// <summary>
    /// Resizes the <see cref="Child"/>.
    /// </summary>
    protected virtual void ResizeChild()
        {
        // The child fills the whole control. Override this method to lay it out differently.
        this.Child.Size = this.Size;
        }

    /// <inheritdoc/>
    protected override void OnSizeChanged(EventArgs e)
        {
        base.OnSizeChanged(e);

        // This also runs before ConfigureChild has added the child to Controls.
        ResizeChild();
        }
    }
