using System;
using System.Collections;
using System.Text;
using System.Management;

namespace Licensing
{
	internal sealed partial class Activation
	{
		/// <summary>
		/// Collection of ReportSection objects reachable by position or by name; the ICollection
		/// members pass straight through to the underlying dictionary.
		/// </summary>
		internal class SectionCollection : ICollection, IEnumerable
		{
			#region Variables.
			private object sections = null;
			#endregion

			#region Properties.
			/// <summary>
			/// Position lookup goes through ValueAt, not the name key.
			/// </summary>
			public Activation.ReportSection this[int index]
			{
				get
				{
					return (Activation.ReportSection)((Activation.ListBackedDictionary)this.sections).ValueAt(index);
				}
			}
			public Activation.ReportSection this[string name]
			{
				get
				{
					return (Activation.ReportSection)((Activation.ListBackedDictionary)this.sections)[name];
				}
			}
			#endregion

			#region ICollection.
			#region Properties.
			public int Count
			{
				get
				{
					return ((Activation.ListBackedDictionary)this.sections).Count;
				}
			}
			public object SyncRoot
			{
				get
				{
					return ((Activation.ListBackedDictionary)this.sections).SyncRoot;
				}
			}
			public bool IsSynchronized
			{
				get
				{
					return ((Activation.ListBackedDictionary)this.sections).IsSynchronized;
				}
			}
			#endregion

			#region Methods.
			/// <summary>
			/// Throws ArgumentException when a section of the same GetName() value is already stored;
			/// otherwise the section is stored under that name.
			/// </summary>
			public void AddSection(Activation.ReportSection section)
			{
				if (((Activation.ListBackedDictionary)this.sections).Contains(section.GetName()))
				{
					throw new ArgumentException(Resources2.StringTable.GetString(8728));
				}
				((Activation.ListBackedDictionary)this.sections).Add(section.GetName(), section);
			}
			public void RemoveSection(string name)
			{
				((Activation.ListBackedDictionary)this.sections).Remove(name);
			}
			public void CopyTo(Array array, int index)
			{
				((Activation.ListBackedDictionary)this.sections).CopyTo(array, index);
			}
			/// <summary>
			/// Typed copy to a ReportSection array, going through the plain ICollection CopyTo.
			/// </summary>
			public void CopyToArray(Activation.ReportSection[] array, int index)
			{
				((ICollection)this.sections).CopyTo(array, index);
			}
			public IEnumerator GetEnumerator()
			{
				return ((Activation.ListBackedDictionary)this.sections).GetEnumerator();
			}
			#endregion
			#endregion

			#region Constructors.
			public SectionCollection()
			{
				// Created here so the indexers, Count and enumeration never see a null dictionary.
				this.sections = new Activation.ListBackedDictionary();
			}
			#endregion
		}
	}
}
