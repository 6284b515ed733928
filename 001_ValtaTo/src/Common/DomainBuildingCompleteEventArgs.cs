/*
 * Event data reporting the outcome of a domain build: a success flag, warning and error lists, and
 * the business and schema objects that were produced. The parameterless constructor starts with
 * empty lists, and the three-argument constructor replaces them with the caller's lists.
 */
using ValtaTo.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ValtaTo.Common
{
    public sealed class DomainBuildingCompleteEventArgs : EventArgs
    {
        #region Fields (4) 

        private bool _buildSuccessful;
        private ArrayList _errors = new ArrayList();
        /// <summary>
        /// This field has no initializer, so WorkObjects is null until a caller assigns it.
        /// </summary>
        private DomainBuildingWorkObjects _workObjects;
        private ArrayList _warnings = new ArrayList();

        #endregion Fields 

        #region Constructors (2) 

        public DomainBuildingCompleteEventArgs()
            : base()
        {
        }

        public DomainBuildingCompleteEventArgs(bool buildSuccessful, ArrayList warnings, ArrayList errors)
            : this()
        {
            _buildSuccessful = buildSuccessful;
            // The caller's lists are stored by reference and replace the empty defaults, so a null
            // argument leaves that property null.
            _warnings = warnings;
            _errors = errors;
        }

        #endregion Constructors 

        #region Properties (4) 

        public bool BuildSuccessful
        {
            get { return _buildSuccessful; }
            set { _buildSuccessful = value; }
        }

        public ArrayList Errors
        {
            get { return _errors; }
            set { _errors = value; }
        }

        public DomainBuildingWorkObjects WorkObjects
        {
            get { return _workObjects; }
            set { _workObjects = value; }
        }

        public ArrayList Warnings
        {
            get { return _warnings; }
            set { _warnings = value; }
        }

        #endregion Properties 
    }

    public sealed class DomainBuildingWorkObjects
    {
        #region Fields (2) 

        /// <summary>
        /// These public lists start empty, so callers can add to them without a null check.
        /// </summary>
        public List<IBusinessObject> _businessObjectCollection = new List<IBusinessObject>();
        public List<ISchemaObject> _schemaObjectCollection = new List<ISchemaObject>();
        #endregion Fields 

    }

}
