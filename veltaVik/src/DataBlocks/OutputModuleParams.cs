/*
 * Output module block that exposes no parameters to the table view: its list is empty, its labels
 * and units are blank, and its value lookups return null.
 */
using System.Collections.Generic;
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;

namespace veltaVik.DataBlocks
{
	public class OutputModuleParams : GenericBlockParams
	{
		public OutputModuleParams(NUCoreApp obj, DeviceParams dev, ApplicationTab _my_tab, int _dir)
			: base(obj, dev, _my_tab, _dir)
		{
			// The block's link manager is switched off when the block is constructed.
			linkman.IsEnabled = false;
		}

		public override List<int> GetParamsToTableList(int lv, int ch)
		{
			return new List<int>();
		}

		public override string GetParamsToTableLabel(int id, int lv, int ch)
		{
			return string.Empty;
		}

		public override string GetParamsToTableCustomUM(int id)
		{
			return string.Empty;
		}

		public override object GetParamsToTable(int lv, int ch, int id, ref ToTableDataType type)
		{
			return null;
		}
	}
}
