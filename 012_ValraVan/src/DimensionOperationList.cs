/*
 * Describes dimension operations by their GraphControl mode. It rebuilds a chosen subset from a
 * list of mode numbers, which is the form OperationModeIntList produces.
 */
using System.Collections.Generic;

namespace ValraVan
{
    public class DimensionOperation
	{
		public GraphControl.MyMode mode;
		public bool isAuto;
		public string text = "";
		public string description = "";

		public DimensionOperation() { }

		public DimensionOperation(GraphControl.MyMode md, bool isauto, string txt, string desc)
		{
			this.mode = md;
			this.isAuto = isauto;
			this.text = txt;
			this.description = desc;
		}
	}


	public class DimensionOperationList : List<DimensionOperation>
	{
		public List<int> OperationModeIntList
		{
			get
			{
				List<int> ret = new List<int>();
				foreach (DimensionOperation op in this)
				{
					ret.Add((int)op.mode);
				}
				return ret;
			}
		}

		/// <summary>
		/// Returns the first operation with that mode. With no match it returns a new operation
		/// whose mode is the enum's default value, never null.
		/// </summary>
		public DimensionOperation GetOperationByMode(GraphControl.MyMode mode)
		{
			foreach (DimensionOperation op in this)
			{
				if (op.mode == mode)
				{
					return op;
				}
			}
			return new DimensionOperation();
		}

		/// <summary>
		/// Clears this list first, so completeList must be a different list. It adds the same
		/// instances in ilist order, repeats included, skips results whose mode is Unbekannt, and
		/// returns this.
		/// </summary>
		public DimensionOperationList CreateListByMode(DimensionOperationList completeList, List<int> ilist)
		{
			this.Clear();
			foreach (int i in ilist)
			{
				DimensionOperation op = completeList.GetOperationByMode((GraphControl.MyMode)i);
				if (op.mode != GraphControl.MyMode.Unbekannt)
				{
					this.Add(op);
				}
			}
			return this;
		}
	}
}
