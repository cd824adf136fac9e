/*
 * Wraps one observable collection of LayoutFieldDeviceData, created empty by the constructor; the
 * public setter can replace it, including with null.
 */
using System.Collections.ObjectModel;

namespace NorveTia.M_BusMasterApplication
{
	/// <summary>
	/// Field device data shown by UserControlEnergyCounter
	/// </summary>
	public class ViewModelCollectionFieldDeviceData
	{
		public ViewModelCollectionFieldDeviceData()
		{
			this.ObservableCollectionFieldDeviceData = new ObservableCollection<LayoutFieldDeviceData>();
		}

		public ObservableCollection<LayoutFieldDeviceData> ObservableCollectionFieldDeviceData { get; set; }
	}
}
