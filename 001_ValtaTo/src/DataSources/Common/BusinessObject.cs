using System;
using System.Collections.Generic;
using System.Linq;

using ValtaTo;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

using System.ComponentModel;
using System.IO;

namespace ValtaTo.DataSources.Common
{
	/// <summary>
	/// Business Object class used for CodeTrigger generations
	/// </summary>
	public sealed class BusinessObject : INotifyPropertyChanged, IBusinessObject
	{
		//instance properties
		private string m_className;
		private string m_paramName;
		private string m_memberVariableName;
		private IDataObject m_dataObject;
		private bool m_selected;
		/// <summary>
		/// Number of outstanding LockSelection calls. While above zero the object reports itself as
		/// selected.
		/// </summary>
		private int m_lockCount;
		private BOPreferences m_preferences;
		private string m_notifications = "";
		private List<ICollectionObject> m_listCollections;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// constructor, takes a data preferences object
		/// </summary>
		/// <param name="preferences"></param>
		public BusinessObject(BOPreferences preferences, IDataObject dataObject)
		{
			//this object will need to obtain a copy of the preferences object
			m_preferences = preferences;
			m_dataObject = dataObject;
			string prefix = "";
			string parameterPrefix = "";
			if (m_preferences != null && !String.IsNullOrEmpty(m_preferences.ClassPrefix))
			{
				// Capitalizes the first letter of the prefix. With prefix "abc" and entity
				// "Order", the names are "AbcOrder", "_abcOrder" and "abcOrder". Without a prefix
				// they are "Order", "_Order" and "Order".
				prefix = m_preferences.ClassPrefix.Substring(0, 1).ToUpper() + m_preferences.ClassPrefix.Substring(1, m_preferences.ClassPrefix.Length - 1);
				parameterPrefix = m_preferences.ClassPrefix.ToLower();
			}

			m_className = prefix + m_dataObject.StrippedEntityName;
			m_memberVariableName = "_" + parameterPrefix + m_dataObject.StrippedEntityName;
			m_paramName = parameterPrefix + m_dataObject.StrippedEntityName;

			//initialize our collection
			m_listCollections = new List<ICollectionObject>();
		}

		/// <summary>
		/// Return the name of the data object associated with this class
		/// </summary>
		public string MemberVariableName
		{
			get
			{
				return m_memberVariableName;
			}
		}

		public string ParameterName
		{
			get
			{
				return m_paramName;
			}
		}

		/// <summary>
		/// Return the connected DataObject item
		/// </summary>
		public IDataObject DataObject
		{
			get
			{
				return m_dataObject;
			}
		}

		public IEnumerable<ICollectionObject> EntityCollections
		{
			get
			{
				return m_listCollections;
			}
		}

		public IEnumerable<IForeignKeyReference> ForeignKeyCollection
		{
			get
			{
				List<IForeignKeyReference> fkColl = new List<IForeignKeyReference>();
				foreach (IEntityField field in this.DataObject.Entity.Fields)
				{
					if (field.IsForeignKey)
						fkColl.Add(field.ForeignKeyReference);
				}
				return fkColl;
			}
		}

		/// <summary>
		/// Append a collection object to this business object
		/// </summary>
		/// <param name="colObject"></param>
		public void AddCollectionObject(ICollectionObject colObject)
		{
			m_listCollections.Add(colObject);
			// Listens to the child business object so its selection changes can re-run the
			// renegade check on this parent.
			colObject.BusinessObject.PropertyChanged += new PropertyChangedEventHandler(CollectionItemChanged);
		}

		/// <summary>
		/// Handle changed events for collection entries by updating the labels
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CollectionItemChanged(object sender, PropertyChangedEventArgs e)
		{
			// A self-referencing entity has itself as a collection child. Re-raising Selected from
			// its own event would recurse.
			if (sender == this) return; //don't loop dude

			//check the Selected property in case it is used for "Renegade"
			if (e.PropertyName == "Selected")
			{
				bool wasSelected = m_selected;
				// Reading Selected can itself set m_selected through a selected collection.
				// Comparing the before and after values catches that change.
				if (Selected) CheckRenegade();

				bool nowSelected = m_selected;
				if (wasSelected != nowSelected && PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
			}
		}

		/// <summary>
		/// Return true if this entity is allowed to have child collections (is not the end of the line)
		/// </summary>
		public bool HasChildren
		{
			get
			{
				return m_listCollections != null && m_listCollections.Count > 0;
			}
		}

		/// <summary>
		/// Return true if this entity has one-to-one foreign keys
		/// </summary>
		public bool HasForeignKeys
		{
			get
			{
				foreach (IEntityField field in ((IDataObject)DataObject).Entity.Fields)
				{
					//loop through all fields and check if the field is a FK
					if (field.IsForeignKey)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Return true if this entity can contain 1-many collections
		/// or 1-1 foreign keys
		/// </summary>
		public bool HasChildrenOrForeignKeys
		{
			get
			{
				return HasChildren || HasForeignKeys;
			}
		}

		/// <summary>
		/// Use the custom Selected property for databinding with checkboxes
		/// </summary>
		public bool Selected
		{
			get
			{
				//a locked object is always selected
				if (m_lockCount > 0) return true;

				if (m_selected) return true;
				if (m_listCollections != null)
				{
					// This getter has a side effect: it selects this object when any of its
					// collections is selected. That locks the data object and raises
					// PropertyChanged.
					if (m_listCollections.Any(collection => collection.Selected))
					{
						//auto select the collections
						Selected = true;
						return true;
					}
				}
				return false;
			}
			set
			{
				// Returning early on an unchanged value keeps the data object's lock and unlock
				// calls paired.
				if (m_selected == value) return;
				m_selected = value;

				//lock or unlock selection on the dataobject for the foreign key references
				if (value)
				{
					m_dataObject.LockSelection();
					CheckRenegade();
				}
				else
				{
					m_dataObject.UnlockSelection();
					ResetNotifications();
				}

				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
			}
		}

		/// <summary>
		/// Rather than litter all of the implementation of collection objects with the same boilerplate,
		/// find and reset the notification here.
		/// </summary>
		private void ResetNotifications()
		{
			m_notifications = "";
			// Every collection must be a CollectionObject. Any other ICollectionObject
			// implementation makes the cast throw.
			foreach (CollectionObject children in this.EntityCollections)
				children.Notifications = "";
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs("Notifications"));
		}

		/// <summary>
		/// Flags unselected collections whose handler already exists in generated code, because
		/// regenerating would drop them. Needs non-null preferences. With output path "C:\Out" and
		/// class "Order", it reads "C:\Out\Implementation\Order.cs".
		/// </summary>
		public void CheckRenegade()
		{
			bool hasRenegade = false;
			//check for renegade children
			foreach (CollectionObject collection in this.EntityCollections)
			{
				if (collection.Selected)
				{
					collection.Notifications = "";
				}
				else
				{

					collection.Notifications = "";

					if (File.Exists(m_preferences.ClassOutputFilePathLocal + "\\Implementation\\" + this.ClassName + ".cs"))
					{
						using (StreamReader inputReader = new StreamReader(m_preferences.ClassOutputFilePathLocal + "\\Implementation\\" + this.ClassName + ".cs"))
						{
							string inputStr = inputReader.ReadToEnd();
							// This is a plain substring test on the existing file for a list typed
							// with the child class name.
							if (inputStr.Contains("IList<" + collection.BusinessObject.ClassName + ">"))
							{
								collection.Notifications = "Renegade: this collection handler will perish.";
								hasRenegade = true;
							}
						}
					}
				}
			}

			//then update


			if (hasRenegade && m_notifications != "Renegade")
			{
				m_notifications = "Renegade";
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Notifications"));
			}
			else if (!hasRenegade && m_notifications == "Renegade")
			{
				m_notifications = "";
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Notifications"));
			}
		}

		/// <summary>
		/// Lock the selection of a business object, if it is referenced by another business object, it cannot be de-selected
		/// </summary>
		public void LockSelection()
		{
			//force select
			m_dataObject.LockSelection();
			// Each selected collection referencing this object adds one lock. Every lock must be
			// balanced by one UnlockSelection.
			m_lockCount++;
			CheckRenegade();

			//trigger property changed
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("IsLocked"));
				PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
			}
		}

		/// <summary>
		/// Unlock the selection of a business object, once all references are unselected, the object may be deselected
		/// </summary>
		public void UnlockSelection()
		{
			//unforce select
			m_dataObject.UnlockSelection();
			m_lockCount--;

			//trigger property changed
			if (IsLocked == false && Selected == false)
			{
				ResetNotifications();
			}

			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("IsLocked"));
				PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
			}
		}

		/// <summary>
		/// Return true if this BusinessObject is referenced by another Business Entity as a 1-1 or 1-many FK.
		/// </summary>
		public bool IsLocked
		{
			get
			{
				return m_lockCount > 0;
			}
		}

		public string ClassName
		{
			get
			{
				return m_className;
			}
		}

		public string Notifications
		{
			get
			{
				return m_notifications;
			}
		}
	}
}
