/*
 * Holds an array of injection containers and adds them by type, by instance, or by instance with a
 * destroyOnLoad flag. It also exposes SetupContainers and Init.
 */
namespace Adic 
{
  using System;
  using Adic.Container;
  
  public interface IContextRoot {
    IInjectionContainer[] containers { get; } 
    /// <summary>
    /// The new() constraint lets this overload construct T itself.
    /// </summary>
    IInjectionContainer AddContainer<T>() where T : IInjectionContainer, new();
    IInjectionContainer AddContainer(IInjectionContainer container);
    IInjectionContainer AddContainer(IInjectionContainer container, Boolean destroyOnLoad);
    void SetupContainers();
    void Init();
  }
}
