/*
 * Models a project with identifying details, an owned Installer and two status values, all exposed
 * as properties that raise change notifications. Most setters also set IsModified to true on every
 * assignment. ConversionState is the only setter that does not, and CreationDate has no setter
 * because the constructors fix it. The copy constructor gives the new project its own Installer
 * copy. The comparer at the end treats projects as equal by name, address, description, creation
 * date and conversion state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using ReactiveUI;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// The UI model for a project, has a Name and a Description
    /// </summary>
    public class Project : BaseModel
    {
        #region FIELDS
        private string address = string.Empty;
        private ProjectSqlConversionState conversionstate = ProjectSqlConversionState.Unknown;
        /// <summary>
        /// Readonly and set only by the constructors that take a creation date or a source project;
        /// otherwise it stays default(DateTime).
        /// </summary>
        private readonly DateTime creationdate;
        private string description = string.Empty;
        /// <summary>
        /// Starts as an empty Installer, so Installer is non-null unless a caller assigns null.
        /// </summary>
        private Installer installer = new Installer();
        private DateTime lastmodified;
        private string name = string.Empty;
        private string oid = string.Empty;
        private ProjectState state = ProjectState.Stopped;
        #endregion

        #region CONSTRUCTORS
        public Project()
        {
        }

        public Project(string name)
        {
            this.name = name;
        }

        public Project(string name, string description)
            : this(name)
        {
            this.description = description;
        }

        public Project(string name, string description, DateTime creation)
            : this(name, description)
        {
            this.creationdate = creation;
        }

        public Project(string name, string description, DateTime creation, string address)
            : this(name, description, creation)
        {
            this.address = address;
        }

        /// <summary>
        /// Fields are written directly, so the copy raises no notifications here. ConversionState
        /// and State are not copied and keep their defaults, Unknown and Stopped.
        /// </summary>
        public Project(Project copyfrom)
        {
            if (copyfrom == null)
            {
                throw new ArgumentNullException("copyfrom");
            }
            this.address = copyfrom.Address;
            this.creationdate = copyfrom.CreationDate;
            this.description = copyfrom.Description;
            // Copying the Installer instead of sharing the reference keeps edits to one project's
            // installer out of the other; a null source installer becomes an empty one.
            this.installer = copyfrom.Installer == null ? new Installer() : new Installer(copyfrom.Installer);
            this.lastmodified = copyfrom.LastModified;
            this.name = copyfrom.Name;
            this.oid = copyfrom.OID;
        }
        #endregion

        #region PUBLIC PROPERTIES

        public string Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.address, value);
                this.IsModified = true;
            }
        }

        public ProjectSqlConversionState ConversionState
        {
            get
            {
                return this.conversionstate;
            }
            set
            {
                // Unlike the other setters, this one does not set IsModified.
                this.RaiseAndSetIfChanged(ref this.conversionstate, value);
            }
        }

        public DateTime CreationDate => creationdate;

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.description, value);
                this.IsModified = true;
            }
        }

        public Installer Installer
        {
            get
            {
                return this.installer;
            }
            // Only replacing the whole Installer goes through here; edits to the Installer's own
            // properties do not reach this setter.
            set
            {
                this.RaiseAndSetIfChanged(ref this.installer, value);
                this.IsModified = true;
            }
        }

        public DateTime LastModified
        {
            get
            {
                return this.lastmodified;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.lastmodified, value);
                this.IsModified = true;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.name, value);
                this.IsModified = true;
            }
        }

        public string OID
        {
            get
            {
                return this.oid;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref this.oid, value);
                this.IsModified = true;
            }
        }

        public ProjectState State
        {
            get
            {
                return this.state;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref this.state, value);
                this.IsModified = true;
            }
        }
        #endregion
    }

    /// <summary>
    /// Hashes three of the five compared fields, which keeps hashes consistent with Equals. OID,
    /// Installer, LastModified and State play no part, so projects that differ only in those
    /// compare equal.
    /// </summary>
    public class BasicProjectEqualityComparer : IEqualityComparer<Project>
    {
        public bool Equals(Project x, Project y) => (x, y) switch
        {
            (null, null) => true,
            (null, _) => false,
            (_, null) => false,
            _ => x.Name == y.Name && x.Address == y.Address && x.Description == y.Description && x.CreationDate == y.CreationDate && x.ConversionState == y.ConversionState
        };

        public int GetHashCode([DisallowNull] Project obj) => HashCode.Combine(obj.Address, obj.Name, obj.Description);
    }
}
