using System;
using System.Collections.Generic;

namespace SydeDex
{
	public class AccountRemovalJob
	{
		public List<int> indexRemove = new List<int>();

		public void RemoveSelectedIndices()
		{
			throw new NotImplementedException("Game client and accounts");
		}
	}
}
