/*
 * Editable data fields for an object's property panel. Each field holds a name, a type and a
 * value, and binds to a DigitiserInput widget. Assigning Input sets the widget's label, fills the
 * widget from Value and applies any hide request made before a widget existed. UpdateFromInput
 * copies the widget's state back into Value. DataFields groups the fields, looks them up by name
 * and converts their values when they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using ObjectEditors.ObjectData;
using UnityEngine;


namespace ObjectEditors.ObjectData
{
    #region Base classes...


    public abstract class BaseDataField
    {
        private DigitiserInput input;

        /// <summary>
        /// Records a hide request made while no widget is attached; the Input setter applies it
        /// once and then clears it.
        /// </summary>
        private bool hide;

        public string Name { get; set; }

        public DataFieldType Type { get; protected set; }

        public object Value { get; set; }

        public DigitiserInput Input
        {
            get { return input; }
            set
            {
                input = value;

                //property labels are named after the contained resource string
                input.Label.text = Name;

                FillInput(input);
                if (hide)
                {
                    hide = false;
                    input.Show(false);
                }
            }
        }

        protected abstract void FillInput(DigitiserInput input);

        public void Show(bool visible)
        {
            if (Input != null)
            {
                Input.Show(visible);
                hide = false;
            }
            else if (!visible)
            {
                hide = true;
            }
        }

        public abstract void UpdateFromInput();

        public void UpdateInputField()
        {
            if (Input != null)
            {
                // Reassigning Input to itself runs the setter again, which refreshes the label and
                // the widget contents from the current Value.
                Input = Input;
            }
        }

        protected BaseDataField(string name, DataFieldType type, object value = null)
        {
            Name = name;
            Type = type;
            Value = value;
        }
    }

    #endregion

    #region Data types.

    public class DataFieldInteger : BaseDataField
    {
        public DataFieldInteger(string name, int number)
            : base(name, DataFieldType.Integer, number)
        {
        }

        public bool IsEditing
        {
            get
            {
                return (Input != null && Input.TextInput != null) ? Input.TextInput.isSelected : false;
            }
        }

        public override void UpdateFromInput()
        {
            int newValue;

            // Text that doesn't parse as an int, such as an empty box or "12a", leaves the
            // previous Value unchanged.
            if (int.TryParse(Input.TextInput.value, out newValue))
            {
                Value = newValue;
            }
        }

        protected override void FillInput(DigitiserInput input)
        {
            input.TextInput.validation = UIInput.Validation.Integer;
            input.TextInput.value = Value.ToString();
        }

    }

    public class DataFieldList : BaseDataField
    {
        private List<string> items;

        public DataFieldList(string name, List<string> items, string value)
            : base(name, DataFieldType.List, value)
        {
            this.items = items;
            // A value missing from the items is only logged; the field still keeps it as its
            // Value.
            if (value != null && !items.Contains(value))
            {
                Debug.LogError(value + " value is not present in list " + name);
            }
        }

        public override void UpdateFromInput()
        {
            Value = Input.ListInput.value;
        }


        EventDelegate handler;


        protected override void FillInput(DigitiserInput input)
        {
            input.ListInput.items = this.items;
            input.ListInput.value = Value != null ? Value.ToString() : null;
            // Removing the handler before adding it keeps a refill from registering the same
            // handler twice on the list's change event.
            if (handler != null)
            {
                Input.ListInput.onChange.Remove(handler);
                Input.ListInput.onChange.Add(handler);
            }
        }

        /// <summary>
        /// The handler is only stored here. It is attached to the list the next time FillInput
        /// runs, which happens when Input is assigned or UpdateInputField is called.
        /// </summary>
        public void SetChangeHandler(EventDelegate.Callback callback)
        {
            handler = new EventDelegate(callback);
        }

        public void RemoveChangeHandler()
        {
            // The handler is detached but kept, so a later refill attaches it again.
            if (Input != null && handler != null)
            {
                Input.ListInput.onChange.Remove(handler);
            }
        }
    }

    public class DataFieldText : BaseDataField
    {
        public DataFieldText(string name, string text)
            : base(name, DataFieldType.Text, text)
        {
        }

        public bool IsEditing
        {
            get
            {
                return (Input != null && Input.TextInput != null) ? Input.TextInput.isSelected : false;
            }
        }

        public override void UpdateFromInput()
        {
            Value = Input.TextInput.value;
        }

        protected override void FillInput(DigitiserInput input)
        {
            input.TextInput.value = Value != null ? Value.ToString() : string.Empty;
        }

    }

    public class DataFieldToggle : BaseDataField
    {
        public DataFieldToggle(string name, bool isChecked)
            : base(name, DataFieldType.Toggle, isChecked)
        {
        }

        public override void UpdateFromInput()
        {
            Value = Input.ToggleInput.value;
        }

        protected override void FillInput(DigitiserInput input)
        {
            // The cast needs Value to be a boxed bool; null or any other type throws here.
            input.ToggleInput.value = (bool)Value;
        }

    }

    #endregion

    #region Lists

    public class DataFields : List<BaseDataField>
    {

        public DataFields()
        {

        }

        public bool IsEditing
        {
            get
            {
                bool isEditing = false;
                // Only DataFieldText items are checked; other kinds of field never report editing.
                foreach (var item in this.OfType<DataFieldText>())
                {
                    if (item.IsEditing)
                    {
                        isEditing = true;
                        break;
                    }
                }
                return isEditing;
            }
        }

        public DataFields Update(string name, object value)
        {
            // First throws InvalidOperationException when no field has this name, and the same
            // holds for both GetValue methods.
            var property = this.First(f => f.Name == name);
            property.Value = value;

            property.UpdateInputField();

            // Returning the list lets calls be chained, for example data.Update(a, 1).Update(b,
            // 2).
            return this;
        }

        public void UpdateFromInput()
        {
            foreach (var field in this)
            {
                field.UpdateFromInput();
            }
        }

        public object GetValue(string name)
        {
            var field = this.First(f => f.Name == name);
            return field.Value;
        }

        public T GetValue<T>(string name)
        {
            var field = this.First(f => f.Name == name);
            if (field.Value == null)
                return default(T);

            if (field.Value.GetType() is T)
                return (T)field.Value;

            // Values are converted with Convert.ChangeType: a stored int 5 read as string gives
            // "5", and a stored string "7" read as int gives 7.
            return (T)Convert.ChangeType(field.Value, typeof(T));
        }

        public T GetEnumValue<T>(string name)
        {
            var output = GetValue<string>(name);
            // The stored string must name a member of T exactly, because Enum.Parse is called
            // case-sensitively; any other string throws.
            return (T)Enum.Parse(typeof(T), output);
        }
    }

    #endregion
}
