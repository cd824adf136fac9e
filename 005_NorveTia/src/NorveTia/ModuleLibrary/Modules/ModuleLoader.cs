using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using log4net;
using NorveTia.ModuleLibrary.ConnectionPoints;

namespace NorveTia.ModuleLibrary.Modules {
  /// <summary>
  /// Creates, configures, wires and runs the modules declared in a configuration file,
  /// and the ones declared later at run time.
  /// </summary>
  public class ModuleLoader : IDisposable {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(ModuleLoader));

    private List<ModuleBase> _collectionModules = new List<ModuleBase>();
    private List<Wire> _collectionWires = new List<Wire>();
    private object _lockCollections = new object();

    /// <summary>
    /// Loads the modules and the wires that the configuration file declares, then runs the modules.
    /// </summary>
    /// <param name="configurationFile">The configuration file: a root element holding Modules/Module and Wires/Wire declarations.</param>
    public ModuleLoader(string configurationFile) {
      XmlDocument documentConfiguration = new XmlDocument();
      documentConfiguration.Load(configurationFile);

      List<ModuleBase> modulesToRun = new List<ModuleBase>();
      foreach (XmlNode nodeModule in documentConfiguration.SelectNodes("/*/Modules/Module")) {
        modulesToRun.Add(CreateModule(nodeModule.OuterXml, false));
      }
      foreach (XmlNode nodeWire in documentConfiguration.SelectNodes("/*/Wires/Wire")) {
        CreateWire(nodeWire.OuterXml);
      }
      foreach (ModuleBase module in modulesToRun) {
        module.Run();
      }
    } // ctor

    /// <summary>
    /// Creates a module from its declaration: &lt;Module assembly="…" type="…" nickname="…"&gt;&lt;Configuration&gt;&lt;Property name="…" value="…"/&gt;&lt;/Configuration&gt;&lt;/Module&gt;.
    /// </summary>
    /// <param name="moduleDeclaration">The module declaration.</param>
    /// <param name="run">True to run the module once created.</param>
    /// <returns>The module, configured.</returns>
    public ModuleBase CreateModule(string moduleDeclaration, bool run) {
      XmlDocument documentModule = new XmlDocument();
      documentModule.LoadXml(moduleDeclaration);
      XmlElement elementModule = documentModule.DocumentElement;

      Assembly assembly = Assembly.Load(elementModule.GetAttribute("assembly"));
      Type type = assembly.GetType(elementModule.GetAttribute("type"), true);
      ModuleBase module = (ModuleBase)Activator.CreateInstance(type);
      module.Name = elementModule.GetAttribute("nickname");
      module.Loader = this;
      module.Configure(moduleDeclaration);

      lock (_lockCollections) {
        _collectionModules.Add(module);
      }
      _logger.InfoFormat("Module {0} of type {1} created", module.Name, type.FullName);

      if (run) {
        module.Run();
      }
      return module;
    }

    /// <summary>
    /// Creates a wire from its declaration: &lt;Wire sourceModuleNickname="…" sourceConnectionPoint="…" targetModuleNickname="…" targetConnectionPoint="…"/&gt;.
    /// </summary>
    /// <param name="wireDeclaration">The wire declaration.</param>
    /// <returns>The wire, bound.</returns>
    public Wire CreateWire(string wireDeclaration) {
      XmlDocument documentWire = new XmlDocument();
      documentWire.LoadXml(wireDeclaration);
      XmlElement elementWire = documentWire.DocumentElement;

      ModuleBase moduleSource = GetModule(elementWire.GetAttribute("sourceModuleNickname"));
      ModuleBase moduleTarget = GetModule(elementWire.GetAttribute("targetModuleNickname"));
      Wire wire = new Wire(moduleSource, elementWire.GetAttribute("sourceConnectionPoint"),
                           moduleTarget, elementWire.GetAttribute("targetConnectionPoint"));
      lock (_lockCollections) {
        _collectionWires.Add(wire);
      }
      return wire;
    }

    /// <summary>
    /// Unbinds a wire.
    /// </summary>
    /// <param name="wire">The wire.</param>
    public void DestroyWire(Wire wire) {
      lock (_lockCollections) {
        if (!_collectionWires.Remove(wire)) {
          return;
        }
      }
      wire.Dispose();
    }

    /// <summary>
    /// Unbinds the wires left on a module, and forgets it.
    /// </summary>
    /// <param name="module">The module.</param>
    /// <param name="shutdown">True to shut the module down.</param>
    public void DestroyModule(ModuleBase module, bool shutdown) {
      lock (_lockCollections) {
        if (!_collectionModules.Remove(module)) {
          return;
        }
      }
      foreach (Wire wire in module.GetWiresInputConnectionPoints()) {
        DestroyWire(wire);
      }
      foreach (Wire wire in module.GetWiresOutputConnectionPoints()) {
        DestroyWire(wire);
      }
      if (shutdown) {
        module.Shutdown();
      }
      _logger.InfoFormat("Module {0} destroyed", module.Name);
    }

    /// <summary>
    /// Finds a module by its nickname.
    /// </summary>
    /// <param name="nickname">The nickname.</param>
    /// <returns>The module, or null.</returns>
    public ModuleBase FindModule(string nickname) {
      lock (_lockCollections) {
        return _collectionModules.Find(module => module.Name == nickname);
      }
    }

    /// <summary>
    /// Unbinds every wire and shuts every module down, the last created first.
    /// </summary>
    public void Dispose() {
      List<Wire> wires;
      List<ModuleBase> modules;
      lock (_lockCollections) {
        wires = new List<Wire>(_collectionWires);
        modules = new List<ModuleBase>(_collectionModules);
      }
      foreach (Wire wire in wires) {
        DestroyWire(wire);
      }
      modules.Reverse();
      foreach (ModuleBase module in modules) {
        DestroyModule(module, true);
      }
    }

    private ModuleBase GetModule(string nickname) {
      ModuleBase module = FindModule(nickname);
      if (null == module) {
        throw new ArgumentException("Unknown module " + nickname);
      }
      return module;
    }
  }
}
