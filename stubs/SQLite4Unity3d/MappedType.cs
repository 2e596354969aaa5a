// Replacement for SQLite4Unity3d handing on to sqlite-net-pcl: shows sqlite-net a row class with its SQLite4Unity3d attributes read as sqlite-net's own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SQLite4Unity3d
{
    // sqlite-net matches its attribute types exactly, so the row class is handed to it through this view,
    // whose type and properties report SQLite.TableAttribute/PrimaryKeyAttribute/AutoIncrementAttribute
    // in place of ours. Instances are still created and read as the real class.
    internal sealed class MappedType : TypeDelegator
    {
        public MappedType(Type type) : base(type)
        {
        }

        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            return Translate(typeImpl.GetCustomAttributesData());
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return Translate(typeImpl.GetCustomAttributes(inherit));
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return Filter(GetCustomAttributes(inherit), attributeType);
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return GetCustomAttributes(attributeType, inherit).Length > 0;
        }

        /// <summary>
        /// A plain TypeDelegator hands back the wrapped type's own PropertyInfo objects; here each
        /// one comes wrapped in a MappedProperty, whose DeclaringType and ReflectedType still name
        /// the real class rather than this view.
        /// </summary>
        public override PropertyInfo[] GetProperties(BindingFlags bindingAttr)
        {
            return typeImpl.GetProperties(bindingAttr).Select(p => (PropertyInfo)new MappedProperty(p)).ToArray();
        }

        internal static object ToSqliteNet(object attribute)
        {
            if (attribute is TableAttribute table)
            {
                return new SQLite.TableAttribute(table.Name);
            }

            if (attribute is PrimaryKeyAttribute)
            {
                return new SQLite.PrimaryKeyAttribute();
            }

            if (attribute is AutoIncrementAttribute)
            {
                return new SQLite.AutoIncrementAttribute();
            }

            return attribute;
        }

        internal static object[] Translate(object[] attributes)
        {
            return attributes.Select(ToSqliteNet).ToArray();
        }

        internal static object[] Filter(object[] attributes, Type attributeType)
        {
            var found = attributes.Where(attributeType.IsInstanceOfType).ToArray();
            var result = (object[])Array.CreateInstance(attributeType, found.Length);
            Array.Copy(found, result, found.Length);
            return result;
        }

        internal static IList<CustomAttributeData> Translate(IList<CustomAttributeData> data)
        {
            return data.Select(d =>
            {
                if (d.AttributeType == typeof(TableAttribute))
                {
                    return new Data(typeof(SQLite.TableAttribute).GetConstructor(new[] { typeof(string) }),
                        new CustomAttributeTypedArgument(typeof(string), d.ConstructorArguments[0].Value));
                }

                if (d.AttributeType == typeof(PrimaryKeyAttribute))
                {
                    return new Data(typeof(SQLite.PrimaryKeyAttribute).GetConstructor(Type.EmptyTypes));
                }

                if (d.AttributeType == typeof(AutoIncrementAttribute))
                {
                    return new Data(typeof(SQLite.AutoIncrementAttribute).GetConstructor(Type.EmptyTypes));
                }

                return d;
            }).ToList();
        }

        private sealed class Data : CustomAttributeData
        {
            private readonly ConstructorInfo _constructor;
            private readonly IList<CustomAttributeTypedArgument> _arguments;

            public Data(ConstructorInfo constructor, params CustomAttributeTypedArgument[] arguments)
            {
                _constructor = constructor;
                _arguments = arguments;
            }

            public override ConstructorInfo Constructor => _constructor;
            public override IList<CustomAttributeTypedArgument> ConstructorArguments => _arguments;
            public override IList<CustomAttributeNamedArgument> NamedArguments => Array.Empty<CustomAttributeNamedArgument>();
        }
    }

    /// <summary>
    /// Unlike the PropertyInfo it wraps, this gives attributes translated by MappedType; every
    /// other member here answers as the wrapped property does, and getting or setting a value goes
    /// to it too.
    /// </summary>
    internal sealed class MappedProperty : PropertyInfo
    {
        private readonly PropertyInfo _property;

        public MappedProperty(PropertyInfo property)
        {
            _property = property;
        }

        public override string Name => _property.Name;
        public override Type PropertyType => _property.PropertyType;
        public override Type DeclaringType => _property.DeclaringType;
        public override Type ReflectedType => _property.ReflectedType;
        public override PropertyAttributes Attributes => _property.Attributes;
        public override bool CanRead => _property.CanRead;
        public override bool CanWrite => _property.CanWrite;
        public override Module Module => _property.Module;
        public override int MetadataToken => _property.MetadataToken;

        public override MethodInfo[] GetAccessors(bool nonPublic)
        {
            return _property.GetAccessors(nonPublic);
        }

        public override MethodInfo GetGetMethod(bool nonPublic)
        {
            return _property.GetGetMethod(nonPublic);
        }

        public override MethodInfo GetSetMethod(bool nonPublic)
        {
            return _property.GetSetMethod(nonPublic);
        }

        public override ParameterInfo[] GetIndexParameters()
        {
            return _property.GetIndexParameters();
        }

        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            return _property.GetValue(obj, invokeAttr, binder, index, culture);
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            _property.SetValue(obj, value, invokeAttr, binder, index, culture);
        }

        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            return MappedType.Translate(_property.GetCustomAttributesData());
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return MappedType.Translate(_property.GetCustomAttributes(inherit));
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return MappedType.Filter(GetCustomAttributes(inherit), attributeType);
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return GetCustomAttributes(attributeType, inherit).Length > 0;
        }
    }
}
