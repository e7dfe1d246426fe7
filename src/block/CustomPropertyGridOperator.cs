using System;
using System.ComponentModel;
using System.Windows.Controls;
using PropertyTools.Wpf;
using umsr50_API.Config;

namespace DiagramDesigner.block
{
    public class CustomPropertyGridOperator : PropertyGridOperator
    {
        /// <summary>
        /// Item creation is left to the base operator unchanged.
        /// </summary>
        protected override PropertyItem CreateCore(PropertyDescriptor pd, PropertyDescriptorCollection properties)
        {
            ArrayAttribute ab = pd.GetFirstAttributeOrDefault<ArrayAttribute>();
            
           
            return base.CreateCore(pd, properties);
        }

        /// <summary>
        /// The label is the property's code name, so any display-name attribute does not change it.
        /// </summary>
        protected override string GetDisplayName(PropertyDescriptor pd, Type declaringType)
        {
            return pd.Name;
        }

        /// <summary>
        /// The key itself is returned as the text, so no resource lookup takes place.
        /// </summary>
        protected override string GetLocalizedString(string key, Type declaringType)
        {
            return key;
        }
    }

}
