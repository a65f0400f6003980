/*
 * Maps control types to hierarchy handlers. The static constructor pre-registers handlers for
 * ContainerControl, TabControl and Form. Get walks the types that EnumerateTypePathTopToBottom
 * yields and returns the handler for the first registered type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public static class ControlHierarchyHandlerRegistry
  {
    /// <summary>
    /// Static field initializers run before this body, so handlers already exists even though it is
    /// declared below.
    /// </summary>
    static ControlHierarchyHandlerRegistry() //-V3076
    {
      Register(typeof (ContainerControl), new ContainerControlHierarchyHandler(), false);
      Register(typeof (TabControl), new TabControlHierarchyHandler(), false);
      Register(typeof (Form), new FormHierarchyHandler(), false);
    } 

    private static readonly Dictionary<Type, IControlHierarchyHandler> handlers =
      new Dictionary<Type, IControlHierarchyHandler>();

    public static void Register(Type type, IControlHierarchyHandler handler, bool replaceExisting = false)
    {
      if(replaceExisting)
      {
        handlers[type] = handler;
      }
      else
      {
        // Dictionary.Add throws ArgumentException for a type that is already registered, so
        // replacing a built-in handler needs replaceExisting set to true.
        handlers.Add(type, handler);
      }
    }

    public static void Unregister(Type type)
    {
      // Removing a type that was never registered does nothing.
      handlers.Remove(type);
    }

    public static IControlHierarchyHandler Get(Type type)
    {
      foreach(var t in type.EnumerateTypePathTopToBottom())
      {
        IControlHierarchyHandler result;
        if(handlers.TryGetValue(t, out result))
        {
          return result;
        }
      }
      // Null means no type on the path has a handler.
      return null;
    }
  }
}
