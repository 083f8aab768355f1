/*
 * Declares single-method interfaces whose names match Unity's MonoBehaviour messages (update,
 * fixed update, late update, focus, pause, quit). It also declares an IFactory that builds an
 * object from an InjectionContext and a two-value ResolutionMode enum.
 */
namespace Adic 
{
  using System;
  using Adic.Injection;
  
  public interface IFactory {
    Object Create(InjectionContext context);
  }
  public interface IFixedUpdatable {
    void FixedUpdate();
  }
  public interface IFocusable {
    void OnApplicationFocus(Boolean hasFocus);
  }
  public interface ILateUpdatable {
    void LateUpdate();
  }
  public interface IPausable {
    void OnApplicationPause(Boolean isPaused);
  }
  public interface IQuitable {
    void OnApplicationQuit();
  }
  public interface IUpdatable {
    void Update();
  }
  public enum ResolutionMode  : int {
    ALWAYS_RESOLVE = 0x0,
    RETURN_NULL = 0x1,
  }
}
