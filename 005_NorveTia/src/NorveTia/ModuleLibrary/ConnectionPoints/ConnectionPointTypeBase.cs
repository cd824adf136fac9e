/*
 * Abstract root for connection point types; it adds no state of its own.
 */
namespace NorveTia.ModuleLibrary.ConnectionPoints {
  public abstract class ConnectionPointTypeBase : IConnectionPointType {
    protected ConnectionPointTypeBase() {
    }
  }
}
