/*
 * Describes classes and the name-keyed tables used to build them. LispClass records a class name,
 * the parent's name and a .NET Type. Each dictionary type maps names to system methods, user
 * functions, access-method names, slot forms or slot values. Their copy constructors and Add
 * methods merge another table entry by entry, so an incoming entry replaces any existing one with
 * the same key. SlotData instead refuses names it already holds.
 */
using System;
using System.Collections.Generic;

namespace PrimeLisp			// various class structures
{
	public class LispClass
	{
		public string class_name;
		public string parent;
		public Type tp;
		public string signature;

		public LispClass (string name, string parent1, Type object_type)
		{	class_name = name;
			parent = parent1;
			tp = object_type;
		}

	} // LispClass

	public class SysMethods : Dictionary <string, StandardMethod>
	{
		public SysMethods() {}

		public void AddMethods(SysMethods methods)
		{
			foreach (var m_name in methods.Keys)
				this[m_name] = methods[m_name];
		}
	}

	public class UserMethods:  Dictionary <string, FunctionValue>
	{
		public UserMethods() {}
		public UserMethods (UserMethods methods)
		{		foreach (var m_name in methods.Keys)
				  this[m_name] = methods[m_name];
		}

		public void AddMethods (UserMethods methods)         // used for inheritance
		{
			foreach (var m_name in methods.Keys)
				 this[m_name] = methods[m_name];
		}

		public void AddMethod(string method_name, FunctionValue m)
		{
			this[method_name] = m;
		}
	}

	public class AccessMethods : Dictionary<string, string> 
	{	public AccessMethods () {}
		public AccessMethods(AccessMethods methods)
		{		foreach (var m_name in methods.Keys)
				  this[m_name] = methods[m_name];
		}

		public void AddMethods(AccessMethods methods)
		{
			foreach (var m_name in methods.Keys)
				this[m_name] = methods[m_name];
		}
	}

	public class SlotForms : Dictionary<string, object>
	{
		public SlotForms() { }
		public SlotForms(SlotForms methods)
		{
			foreach (var m_name in methods.Keys)
				this[m_name] = methods[m_name];
		}

		public void AddForms(SlotForms methods)
		{
			foreach (var m_name in methods.Keys)
				this[m_name] = methods[m_name];
		}
	}

	public class SlotData : Dictionary<string, object>
	{
		/// <summary>
		/// Every slot starts as an empty string; a name repeated in slot_names just overwrites its
		/// own entry.
		/// </summary>
		public SlotData(List<string> slot_names)
		{
			foreach (var slot in slot_names)
				this[slot] = "";
		}

		/// <summary>
		/// Stops at the first name already present and returns false, leaving the names added
		/// before it in place; returns true only when every name was new.
		/// </summary>
		public bool AddSlots(List<string> slot_names)
		{
			foreach (var slot in slot_names)
			{
				if (this.ContainsKey(slot))
					return false;

				this[slot] = "";
			}
			return true;
		}
	}


}
