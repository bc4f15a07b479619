/*
 * A typed wrapper over CollectionBase that stores NetworkAdapter objects and returns them by
 * position through the indexer.
 */
using System.Collections;
using System.Management;
using homegrown.util;

namespace homegrown.net
{
	public class NetworkAdapterList : CollectionBase
	{
		public NetworkAdapterList()
		{
		}
		
		public void Add(NetworkAdapter adapter)
		{
			List.Add(adapter);
		}
		
		public NetworkAdapter this[int index] 
		{ 
			get 
			{return (NetworkAdapter)List[index];} 
		}
	}
}
