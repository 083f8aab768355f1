/*
 * Passes an IInjectionContainer to a setup object to configure; one method, no return value.
 */
namespace Adic 
{
  using System.Runtime.CompilerServices;
  using Adic.Container;
  using UnityEngine;
  using UnityEngine.EventSystems;
  
  public interface IBindingsSetup {
    void SetupBindings(IInjectionContainer container);
  }
}
