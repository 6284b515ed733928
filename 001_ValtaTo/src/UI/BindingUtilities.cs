using ValtaTo.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ValtaTo.UI
{
    /// <summary>
    /// Follows the data sources the tool window shows. OnCodeGenerationComplete is raised with the
    /// data source as sender when its code generation ends.
    /// </summary>
    public sealed class BindingUtilities : INotifyPropertyChanged
    {
        private readonly List<IDataSource> _dataSources = new List<IDataSource>();

        public event EventHandler OnCodeGenerationComplete;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool DataSourceConnected
        {
            get { return _dataSources.Exists(ds => ds.ConnectionStatus == Enums.ConnectionStatus.Successful); }
        }

        /// <summary>
        /// notify raises PropertyChanged for the bindings at once. A data source already held is
        /// not added (nor listened to) again.
        /// </summary>
        public void AddBindableDataSource(IDataSource dataSource, bool notify)
        {
            if (!_dataSources.Contains(dataSource))
            {
                dataSource.OnCodeGenerationStatusChanged += DataSource_OnCodeGenerationStatusChanged;
                _dataSources.Add(dataSource);
            }
            if (notify) RaisePropertyChanged();
        }

        public void ClearAllBindableDataSources(bool notify)
        {
            foreach (IDataSource dataSource in _dataSources)
                dataSource.OnCodeGenerationStatusChanged -= DataSource_OnCodeGenerationStatusChanged;
            _dataSources.Clear();
            if (notify) RaisePropertyChanged();
        }

        private void DataSource_OnCodeGenerationStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!((IDataSource)sender).CodeGenerationInProgress && OnCodeGenerationComplete != null)
                OnCodeGenerationComplete(sender, EventArgs.Empty);
        }

        private void RaisePropertyChanged()
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("DataSourceConnected"));
        }
    }
}
