using ValtaTo;
using ValtaTo.DataSources;
using ValtaTo.DataSources.Common;
using ValtaTo.Interfaces;

using System.ComponentModel;

namespace ValtaTo.DataSources.Common
{
	/// <summary>
	/// A one-to-many child collection option. While selected, it forces its child business object
	/// to stay selected.
	/// </summary>
	public sealed class CollectionObject : INotifyPropertyChanged, ICollectionObject
	{
		private IEntityField m_primaryKeyField;
		private IEntityField m_foreignKeyField;
		private IBusinessObject m_businessObject;
		private bool m_selected;
		private string m_notifications = "";

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Starts unselected, so construction takes no lock on the business object.
		/// </summary>
		public CollectionObject(IBusinessObject bo, IEntityField primaryKeyField, IEntityField foreignKeyField)
		{
			m_primaryKeyField = primaryKeyField;
			m_foreignKeyField = foreignKeyField;
			m_businessObject = bo;
			m_selected = false;
		}

		/// <summary>
		/// Get or Set this collection's PrimaryKeyField value
		/// </summary>
		public IEntityField PrimaryKeyField
		{
			get
			{
				return m_primaryKeyField;
			}
			set
			{
				m_primaryKeyField = value;
			}
		}

		/// <summary>
		/// Get or Set this collection's ForeignKeyField value
		/// </summary>
		public IEntityField ForeignKeyField
		{
			get
			{
				return m_foreignKeyField;
			}
			set
			{
				m_foreignKeyField = value;
			}
		}

		/// <summary>
		/// Get or Set this collection's BusinessObject value
		/// </summary>
		public IBusinessObject BusinessObject
		{
			get
			{
				return m_businessObject;
			}
			set
			{
				m_businessObject = value;
			}
		}

		/// <summary>
		/// Get or Set this function, determined whether the check boxes are checked in the UI,
		/// which indicates whether we will create a collection entity or not.
		/// </summary>
		public bool Selected
		{
			get
			{
				return m_selected;
			}
			set
			{
				// Returning early on an unchanged value ensures each selection adds exactly one
				// lock and each deselection removes exactly one.
				if (m_selected == value) return; //dont notify no change
				m_selected = value;


				if (value)
				{
					// Locking raises PropertyChanged on the child business object, which lets the
					// owning parent re-run its renegade check.
					m_businessObject.LockSelection();
				}
				else
				{
					m_businessObject.UnlockSelection();
				}

				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
			}
		}

		/// <summary>
		/// Return extra information about this collection - used to build Databound collections.
		/// </summary>
		public string Notifications
		{
			get
			{
				return m_notifications;
			}
			set
			{
				// Events are raised only on a real change. Repeated writes of the same text stay
				// silent.
				if (value != m_notifications)
				{
					m_notifications = value;
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("Notifications"));
				}
			}
		}

		public IEntity Entity
		{
			get
			{
				return this.BusinessObject.DataObject.Entity;
			}
		}
	}
}
