/*
 * Holds a group's ID, caption and agent IDs, which SaveAgents adds from a comma-separated string,
 * each ID stored once as both key and value.
 */
using System;
using System.Collections;

namespace LanriDor.AppMon.AmAdminConsole
{

	public class Software_GroupMemberInformation
	{
		public string GroupID;
		public string Caption;
		public System.Collections.Hashtable AgentList;
		
		public Software_GroupMemberInformation()
		{
			GroupID="";
			Caption="";
			AgentList=new Hashtable();
		}
		
		public void SaveAgents(string LAID)
		{
			if(LAID!=null)
			{
				char[] sc={','};
				string[] mc=LAID.Split(sc);
				foreach(string t in mc)
				{
					// Hashtable.Add throws on an existing key, so repeats are skipped; "a,b,a"
					// stores a and b.
					if(AgentList[t]==null)
					{
						AgentList.Add(t,t);
					}
				}
			}
		}
	}
}
