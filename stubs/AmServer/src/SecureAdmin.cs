// Stand-in for the monitoring server, service SecureAdmin: the console's user and group accounts.
// Answers get_users, get_groups, create_user, update_user, delete_user, create_group, update_group and
// delete_group from the store's <secureadmin> (seeded by AmServerSeed\secureadmin.xml). A user keeps
// the password hash the console sends; a group with editable='false' cannot be changed or removed.
using System;
using System.Xml;

namespace LanriDor.AppMon.Stubs
{
	public partial class CAmServerStub
	{
		private XmlElement FindUser(string name)
		{
			return (XmlElement)Area("secureadmin").SelectSingleNode("users/user[@name=" + Literal(name) + "]");
		}

		private XmlElement FindGroup(string name)
		{
			return (XmlElement)Area("secureadmin").SelectSingleNode("groups/group[@name=" + Literal(name) + "]");
		}

		private XmlElement ListElement(string name)
		{
			XmlElement list = (XmlElement)Area("secureadmin").SelectSingleNode(name);
			if ( null == list )
				list = (XmlElement)Area("secureadmin").AppendChild(Store.CreateElement(name));
			return list;
		}

		private XmlElement ExistingUser(XmlDocument parameters)
		{
			string name = RequiredParam(parameters, "user_name");
			XmlElement user = FindUser(name);
			if ( null == user )
				throw new CAmServerException(string.Format("User '{0}' does not exist.", name));
			return user;
		}

		private XmlElement EditableGroup(XmlDocument parameters)
		{
			string name = RequiredParam(parameters, "group_name");
			XmlElement group = FindGroup(name);
			if ( null == group )
				throw new CAmServerException(string.Format("Group '{0}' does not exist.", name));
			if ( "false" == group.GetAttribute("editable").ToLower() )
				throw new CAmServerException(string.Format("Group '{0}' cannot be changed.", name));
			return group;
		}

		// Replaces the children of owner by <tag name='value'/> for each value.
		private void SetNamedChildren(XmlElement owner, string tag, string[] values)
		{
			owner.IsEmpty = true;
			foreach ( string value in values )
			{
				XmlElement child = Store.CreateElement(tag);
				child.SetAttribute("name", value);
				owner.AppendChild(child);
			}
		}

		// The user's groups from the request; each must exist.
		private string[] RequestGroups(XmlDocument parameters)
		{
			string[] groups = Params(parameters, "group");
			foreach ( string group in groups )
			{
				if ( null == FindGroup(group) )
					throw new CAmServerException(string.Format("Group '{0}' does not exist.", group));
			}
			return groups;
		}

		[ServiceFunction("SecureAdmin", "get_users")]
		private string GetUsers(XmlDocument parameters)
		{
			XmlElement users = (XmlElement)ListElement("users").CloneNode(true);
			foreach ( XmlElement user in users.SelectNodes("user") )
				user.RemoveAttribute("password");
			return Reply("get_users", users.OuterXml);
		}

		[ServiceFunction("SecureAdmin", "get_groups")]
		private string GetGroups(XmlDocument parameters)
		{
			return Reply("get_groups", ListElement("groups").OuterXml);
		}

		[ServiceFunction("SecureAdmin", "create_user")]
		private string CreateUser(XmlDocument parameters)
		{
			string name = RequiredParam(parameters, "user_name");
			if ( null != FindUser(name) )
				throw new CAmServerException(string.Format("User '{0}' already exists.", name));
			string password = RequiredParam(parameters, "password");
			string[] groups = RequestGroups(parameters);

			XmlElement user = Store.CreateElement("user");
			user.SetAttribute("name", name);
			user.SetAttribute("password", password);
			SetNamedChildren(user, "group", groups);
			ListElement("users").AppendChild(user);
			return Reply("create_user", true, "User created.");
		}

		[ServiceFunction("SecureAdmin", "update_user")]
		private string UpdateUser(XmlDocument parameters)
		{
			XmlElement user = ExistingUser(parameters);
			string password = Param(parameters, "password");
			string[] groups = RequestGroups(parameters);

			if ( null != password && "" != password )
				user.SetAttribute("password", password);
			SetNamedChildren(user, "group", groups);
			return Reply("update_user", true, "User updated.");
		}

		[ServiceFunction("SecureAdmin", "delete_user")]
		private string DeleteUser(XmlDocument parameters)
		{
			XmlElement user = ExistingUser(parameters);
			user.ParentNode.RemoveChild(user);
			return Reply("delete_user", true, "User deleted.");
		}

		[ServiceFunction("SecureAdmin", "create_group")]
		private string CreateGroup(XmlDocument parameters)
		{
			string name = RequiredParam(parameters, "group_name");
			if ( null != FindGroup(name) )
				throw new CAmServerException(string.Format("Group '{0}' already exists.", name));

			XmlElement group = Store.CreateElement("group");
			group.SetAttribute("name", name);
			group.SetAttribute("editable", "true");
			SetNamedChildren(group, "module", Params(parameters, "module"));
			ListElement("groups").AppendChild(group);
			return Reply("create_group", true, "Group created.");
		}

		[ServiceFunction("SecureAdmin", "update_group")]
		private string UpdateGroup(XmlDocument parameters)
		{
			XmlElement group = EditableGroup(parameters);
			SetNamedChildren(group, "module", Params(parameters, "module"));
			return Reply("update_group", true, "Group updated.");
		}

		// Removes the group and every user's membership of it.
		[ServiceFunction("SecureAdmin", "delete_group")]
		private string DeleteGroup(XmlDocument parameters)
		{
			XmlElement group = EditableGroup(parameters);
			string name = group.GetAttribute("name");
			group.ParentNode.RemoveChild(group);
			foreach ( XmlNode member in ListElement("users").SelectNodes("user/group[@name=" + Literal(name) + "]") )
				member.ParentNode.RemoveChild(member);
			return Reply("delete_group", true, "Group deleted.");
		}
	}
}
