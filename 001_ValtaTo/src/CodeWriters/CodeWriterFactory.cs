/*
 * Picks a field type converter for a data source and code language. Converters exist only for C#,
 * one for each data source listed, and any other combination returns null.
 */
using ValtaTo.CodeWriters.CS.MSQL1;
using ValtaTo.CodeWriters.CS.MYSQL1;
using ValtaTo.CodeWriters.CS.OracleSQL1;
using ValtaTo.Enums;
using ValtaTo.Interfaces;

namespace ValtaTo.CodeWriters
{
    public sealed class CodeWriterFactory
    {
        public CodeWriterFactory()
        {
        }

        /// <summary>
        /// Each call builds a new converter. For example, CS with MYSQL55 gives a
        /// MYSQL1FieldTypeConverter, while a data source missing from the switch falls through to
        /// null.
        /// </summary>
        public static IFieldTypeConverter GetFieldTypeConverter(DataSourceType eDataSourceType, CodeLanguage eCodeLanguage)
        {
            if (eCodeLanguage == CodeLanguage.CS)
            {
                switch (eDataSourceType)
                {
                    case DataSourceType.MSSQLSERVER:
                        return new MSQL1FieldTypeConverter();
                    
                    case DataSourceType.ORACLEGENERIC:
                        return new OracleSQL1FieldTypeConverter();

                    case DataSourceType.MYSQL55:
                        return new MYSQL1FieldTypeConverter();
                }
            }

            return null; // No matching converter found
        }
    }
}
