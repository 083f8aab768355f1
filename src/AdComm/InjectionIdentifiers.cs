/*
 * Keys that tell apart container bindings of a shared type.
 */
namespace AdComm {

  public class InjectionIdentifiers {
    public enum Constants {
      DataVersion
    }
  }
}
