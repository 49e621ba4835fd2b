/*
 * Builds an instance of a user class. It rejects abstract classes, gives the object its own copies
 * of the class's access maps and init forms, and creates one empty-string slot per slot name. It
 * then follows parent names through context.symbols.user_classes, merging each ancestor's maps,
 * forms and slots in turn. A missing parent or ancestor, or a slot name declared twice along the
 * chain, ends creation with a LispException.
 */
using PrimeLisp_DLL;

namespace PrimeLisp
{
	public class UserDefinedObject
	{
		public AccessMethods write_access;
		public AccessMethods read_access;
		public AccessMethods init_access;
		public AccessMethods boundp_access;
		public SlotForms init_forms;
		public UserDefinedClass class_ref;
		public SlotData slots;


		public UserDefinedObject(UserDefinedClass class1, LispContext context)
		{
			if (class1.abstract_type)
				throw new LispException(context, "ERROR: create", 0, 0, "ATTEMPT has been made to create an object of an abstract class:" + class1.class_name);

			class_ref = class1;
			// Copies are made so that merging ancestor entries below changes only this object's
			// maps, not the class's.
			write_access = new AccessMethods(class_ref.write_access);           // clone it initially for efficiency
			read_access = new AccessMethods(class_ref.read_access);
			init_access = new AccessMethods(class_ref.init_access);
			boundp_access = new AccessMethods(class_ref.boundp_access);
			init_forms = new SlotForms(class_ref.init_forms);
			slots = new SlotData(class_ref.slot_names);

			// transfer slots from ancestors

			if (class_ref.parent == null)
				return;
			UserDefinedClass ancestor;
			bool found = context.symbols.user_classes.TryGetValue(class_ref.parent, out ancestor);
			if (!found)
				throw new LispException(context, "ERROR: create", 0, 0, "The parent class is not defined:" + class1.class_name);

			while (ancestor != null)
			{	write_access.AddMethods(ancestor.write_access);
				read_access.AddMethods(ancestor.read_access);
				init_access.AddMethods(ancestor.init_access);
				boundp_access.AddMethods(ancestor.boundp_access);
				init_forms.AddForms(ancestor.init_forms);
				// Example: C declares slot x, its parent B declares y, and grandparent A declares
				// x. C's and B's slots merge, then A's x is already present and creation fails.
				if (!slots.AddSlots(ancestor.slot_names))
					throw new LispException(context, "ERROR: create", 0, 0, "class:" + class_ref.class_name + "; ancestor:" + ancestor.class_name +"; an attempt to redefine parent slots");

				if (ancestor.parent == null)
					break;
				string ancestor_parent = ancestor.parent;
				found = context.symbols.user_classes.TryGetValue(ancestor_parent, out ancestor);
				if (!found)
					throw new LispException(context, "ERROR: create", 0, 0, "An ancestor is not defined:" + ancestor_parent);
			}
		}
	}
}
