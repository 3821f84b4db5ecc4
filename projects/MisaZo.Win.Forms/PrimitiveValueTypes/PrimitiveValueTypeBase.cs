/*
 * Shared base for single-type value editors: interface members are implemented explicitly and
 * forward to protected overrides, so callers see only IPrimitiveValueType while subclasses supply
 * the controls. SetInitial fills _value, Load pushes it into the controls, Save pulls it back and
 * GetValue returns it, so GetValue reflects the last Save rather than unsaved edits. Subclasses
 * that build their controls in CreateControls need it called before Load or Save.
 */
using System;
using System.Windows.Forms;
using MisaZo.Types;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.PrimitiveValueTypes
{
    public abstract class PrimitiveValueTypeBase<TValue> : IPrimitiveValueType
    {
        event EventHandler IPrimitiveValueType.ValueChanged
        {
            add => _valueChanged += value;
            remove => _valueChanged -= value;
        }
        private EventHandler _valueChanged;

        string IPrimitiveValueType.TypeName => TypeName;
        Type IPrimitiveValueType.Type => typeof(TValue);

        bool IPrimitiveValueType.ValueIsThisType(object value)
        {
            return ValueIsThisType(value);
        }

        void IPrimitiveValueType.CreateControls(Control container)
        {
            CreateControls(container);
        }

        void IPrimitiveValueType.Load()
        {
            Load();
        }

        void IPrimitiveValueType.Save()
        {
            Save();
        }

        void IPrimitiveValueType.SetInitial(object initialValue)
        {
            SetInitial(initialValue);
        }

        object IPrimitiveValueType.GetValue()
        {
            return _value;
        }

        protected readonly EventJoiner _valueChangedEventJoiner;
        protected TValue _value;

        protected abstract string TypeName { get; }
        protected abstract void CreateControls(Control container);
        protected abstract void Load();
        protected abstract void Save();

        public PrimitiveValueTypeBase()
        {
            _valueChangedEventJoiner = new EventJoiner(() => _valueChanged?.Invoke(this, EventArgs.Empty));
        }

        protected virtual void SetInitial(object initialValue)
        {
            if (initialValue == null)
                _value = default(TValue);
            else
                _value = (TValue)Convert.ChangeType(initialValue, typeof(TValue));
        }

        protected virtual bool ValueIsThisType(object value)
        {
            // Exact type test only: a boxed int is not a long here, and null returns false.
            return value is TValue;
        }
    }
}
