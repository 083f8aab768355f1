/*
 * Declares the binding event and condition delegates, the three BindingInstance kinds, and an
 * interface that starts a binding from a generic or a runtime Type.
 */
namespace Adic.Binding 
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using Adic.Container;
  using Adic.Injection;
  
  /// <summary>
  /// The binding is passed by ref, so a handler can replace the caller's value.
  /// </summary>
  public delegate void BindingAddedHandler(IBinder source, ref BindingInfo binding);
  public delegate Boolean BindingCondition(InjectionContext context);
  public enum BindingInstance  : int {
    Transient = 0x0,
    Singleton = 0x1,
    Factory = 0x2,
  }
  public delegate void BindingRemovedHandler(IBinder source, Type type, IList<BindingInfo> bindings);
  public interface IBindingCreator {
    IBindingFactory Bind<T>();
    IBindingFactory Bind(Type type);
  }
}
