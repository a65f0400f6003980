/*
 * Makes reflection and designers see TAbstract as TBase. For the reflection type and for instance
 * creation it swaps TAbstract for TBase. Every other type goes to the provider that was registered
 * for TAbstract when this object was built, which becomes its parent.
 */
#region using
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ZALRIVO.Common.Helpers;
#endregion

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public class AbstractControlDescriptionProvider<TAbstract, TBase>
          : TypeDescriptionProvider //-V3072
  {
    public AbstractControlDescriptionProvider()
            : base(TypeDescriptor.GetProvider(typeof(TAbstract)))
    {
    }

    public override Type GetReflectionType(Type objectType, object instance)
    {
      if(objectType == typeof(TAbstract))
      {
        return typeof(TBase);
      }

      return base.GetReflectionType(objectType, instance);
    }

    public override object CreateInstance(IServiceProvider provider,
            Type objectType, Type[] argTypes, object[] args)
    {
      if(objectType == typeof(TAbstract))
      {
        // Only TAbstract is redirected, so TBase must be a concrete type that can be created with
        // the same arguments.
        objectType = typeof(TBase);
      }

      return base.CreateInstance(provider, objectType, argTypes, args);
    }
  }
}
