using System;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// A public instance field or readable property of a type, read and written alike.
    /// </summary>
    public class FieldOrPropertyMember
    {
        public FieldOrPropertyMember(FieldInfo field)
        {
            Info = field;
            Type = field.FieldType;
            IsReadOnly = field.IsInitOnly || field.IsLiteral;
        }

        public FieldOrPropertyMember(PropertyInfo property)
        {
            Info = property;
            Type = property.PropertyType;
            IsReadOnly = !property.CanWrite;
        }

        public MemberInfo Info { get; }

        public string Name => Info.Name;

        /// <summary>
        /// The field or property type.
        /// </summary>
        public Type Type { get; }

        public bool IsReadOnly { get; }

        public object GetValue(object target)
        {
            return Info is FieldInfo field ? field.GetValue(target) : ((PropertyInfo)Info).GetValue(target);
        }

        public void SetValue(object target, object value)
        {
            if (Info is FieldInfo field)
                field.SetValue(target, value);
            else
                ((PropertyInfo)Info).SetValue(target, value);
        }

        public override string ToString()
        {
            return Info.DeclaringType.Name + "." + Name;
        }
    }
}
