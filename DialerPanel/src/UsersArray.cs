/*
 * Adds or removes a user ID in an array of IDs, returning a new array when it changes and the
 * input array otherwise.
 */
using System.Linq;

namespace DialerPanel
{
	public class UsersArray
	{
		public static long[] Add(long[] array, long userID)
        {
			// A null array is treated as empty.
			var l = (array != null) ? array.ToList() : new System.Collections.Generic.List<long>();
			if (!l.Contains(userID))
			{
				l.Add(userID);
				return l.ToArray();
			}
			else
			{
				return array;
			}
		}
		public static long[] Remove(long[] array , long userID)
        {
			var l = array.ToList();
			if(l.Contains(userID))
			{
				l.Remove(userID);
				return l.ToArray();
			}
			else
			{
				return array;
			}
        }
	}
}
