namespace ValtaTo.Enums
{
    public enum DataSourceType { MSSQLSERVER, ORACLEGENERIC, MYSQL55, XMLFILE }

    /// <summary>
    /// Unverified comes first: a new data source starts unverified.
    /// </summary>
    public enum ConnectionStatus { Unverified, Successful, Unsuccessful }

    /// <summary>
    /// Member names are parsed from the settings text, so CS must stay spelled as it is.
    /// </summary>
    public enum CodeLanguage { CS }

    public enum Environment { Unknown, Standalone, API, ActiveXCtrl, EnterpriseArchitect, VisualStudio2010, VisualStudio2012, VisualStudio2013, VisualStudio2014, VisualStudio2015, VisualStudio2017 }

    public enum NotificationStatus { Error, Warning }

    public enum OperationTypeCode
    {
        Unknown,
        InsertOne,
        UpdateOneByPrimaryKey,
        DeleteOneByPrimaryKey,
        DeleteOneByUniqueConstraint,
        DeleteAllByForeignKey,
        SelectAll,
        SelectAllCount,
        SelectOneByPrimaryKey,
        SelectOneByUniqueConstraint,
        SelectAllByForeignKey,
        SelectAllByForeignKeyCount,
        SelectAllBySearchFields,
        SelectAllBySearchFieldsCount,
        SelectAllByCriteria,
        SelectAllByCriteriaCount,
        SelectAllByCriteriaProjection
    }
}
