using System.Collections.Generic;
using System;
using NorveTia.ModuleLibrary.Configuration;
using NorveTia.ModuleLibrary.Modules;
using NorveTia.ModuleLibrary.RawParameters;

namespace NorveTia.PelsaRex.MBus
{
	/// <summary>
    /// Classe base per i contatori mbus
	/// </summary>
    public class MeasureDeviceMBusEnergyCounterBase : ModuleBase
    {
        /// <summary>
        /// Shutdown
        /// </summary>
        public override void Shutdown()
        {

        }

        /// <summary>
        /// Run
        /// </summary>
        public override void Run()
        {

        }

        #region constructor and protected variables
        public MeasureDeviceMBusEnergyCounterBase()
		{
		}

        //variabili condivise
        protected static Guid? _ownerActiveDeviceSelectionBySecondaryAddress = null;        
        protected static Object _lockOwnerActiveDeviceSelectionBySecondaryAddress = new Object();

        protected static Guid? _ownerExclusiveEnquireMultiframeData = null;
        protected static Object _lockOwnerExclusiveEnquireMultiframeData = new Object();

        protected static Guid? _ownerSelectedDeviceAsTargetForSecondaryAddressMessages = null;        
        protected static Object _lockOwnerSelectedDeviceAsTargetForSecondaryAddressMessages = new Object();

        protected static List<Guid> _listRoundRobinOrder = new List<Guid>();        
        protected static Object _lockListRoundRobinOrder = new Object();
        #endregion
    }
}
