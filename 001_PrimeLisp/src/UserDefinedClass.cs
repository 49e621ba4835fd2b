/*
 * A user class recorded with the Type UserDefinedClass. It holds slot names, an abstract flag,
 * four access maps, slot init forms, and four method tables keyed by name: primary, around, before
 * and after. The constructor gives each method table its own dictionary and, when a parent name is
 * given, copies the parent's entries into it. Slots and access maps are not copied here; object
 * creation merges them.
 */
using System.Collections.Generic;
using PrimeLisp_DLL;

namespace PrimeLisp			// various class structures
{
	public class UserDefinedClass : LispClass
	{
		public List<string> slot_names = new List<string>();
		public bool abstract_type = false;
		public AccessMethods write_access = new AccessMethods();
		public AccessMethods read_access = new AccessMethods();
		public AccessMethods init_access = new AccessMethods();
		public AccessMethods boundp_access = new AccessMethods();
		public SlotForms init_forms = new SlotForms();
		public UserMethodLists primary = null;
		public UserMethodLists around = null;
		public UserMethodLists before = null;
		public UserMethodLists after = null;

		public UserDefinedClass (string name, string parent_name, LispContext context) : base (name, parent_name, typeof(UserDefinedClass))
		   {	
				primary = new UserMethodLists();
				around = new UserMethodLists();
				before = new UserMethodLists();
				after = new UserMethodLists();

				if (parent_name != null)
				{	UserDefinedClass parent = context.symbols.user_classes[parent_name];
					// Only the direct parent's tables are read. Because the parent copied its own
					// parent's entries when it was built, earlier ancestors' methods arrive
					// through it, while methods added to the parent afterwards do not reach this
					// class.
					if (parent != null)
					{	foreach (var m_name in parent.primary.Keys)
							primary[m_name] = parent.primary[m_name];
						foreach (var m_name in parent.around.Keys)
							around[m_name] = parent.around[m_name];
						foreach (var m_name in parent.before.Keys)
							before[m_name] = parent.before[m_name];
						foreach (var m_name in parent.after.Keys)
							after[m_name] = parent.after[m_name];
					}
				}
		   }
		   //
		   // note that slot_names, writemethods, and readmethods are not transferred directly at this stage
		   // instead, they are transferred from the ancestors when an instance of the class is created
		   //
	} // UserDefinedClass 

	public class UserMethodLists : Dictionary <string, TypedList<FunctionValue> >
	{
		public UserMethodLists () {}
	}
}
