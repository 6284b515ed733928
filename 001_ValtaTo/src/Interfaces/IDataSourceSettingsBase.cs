/*
 * Save and load pair over XmlTextWriter and XmlNode for settings objects.
 */
using System.Xml;

namespace ValtaTo.Interfaces
{
	public interface IDataSourceSettingsBase
	{
		void SaveSettings(XmlTextWriter appConfig);
		void LoadSettings(XmlNode node);
	}
}
