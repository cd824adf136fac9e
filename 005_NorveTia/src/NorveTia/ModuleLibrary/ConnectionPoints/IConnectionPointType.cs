namespace NorveTia.ModuleLibrary.ConnectionPoints {
  /// <summary>
  /// Marks the information types carried by connection points.
  /// </summary>
  public interface IConnectionPointType {
  }
}
