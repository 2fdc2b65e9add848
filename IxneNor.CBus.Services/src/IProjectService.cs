using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Services
{
    #region IProjectService
    public interface IProjectService
    {
        #region Properties
        /// <summary>
        /// A mutable DynamicData source list; edits made through it reach every connected observer
        /// directly.
        /// </summary>
        SourceList<KeyValuePair<string, System.DateTime>> ApplicationLogList { get; }
        Project CurrentProject { get; set; }
        /// <summary>
        /// Emits the Project that was closed, so observers can tear down state tied to it.
        /// </summary>
        IObservable<Project> CurrentProjectClosed { get; }
        IObservableCache<Project, string> ObservableProjectsCache { get; }

        /// <summary>
        /// Indicates whether the current project is being converted.
        /// </summary>
        bool ProjectConversionIsRunning { get; set; }
        #endregion

        #region Actions

        /// <summary>
        /// Network addresses are strings here, unlike the int addresses in INetworkService; the
        /// same applies to the pause and resume methods.
        /// </summary>
        void ClearApplicationLogForNetwork(string networkAddress);

        Task<bool> CloseCurrentProjectAsync();

        Task<bool> CloseCurrentProjectOnApplicationCloseAsync();

        Task CloseProjectAsync(string projectname);

        Task CreateProjectAsync(string projectname);

        Task DeleteProjectAsync(string projectname);

        Task<IEnumerable<Project>> GetProjectsAsync();

        bool IsProjectNameUnique(string projectname);

        Task LoadProjectAsync(string projectname);

        Task OpenProjectAsync(string projectname);

        void PauseApplicationLog(string networkAddress);

        Task RenameProjectAsync(string oldname, string newname);

        void ResumeApplicationLog(string networkAddress);

        Task SetOwnerDetailsAsync(string projectname, Installer installer);

        Task SetProjectDescriptionAsync(string projectname, string description);

        /// <summary>
        /// Updates the conversion state of the current project.
        /// </summary>
        /// <param name="project">The project name.</param>
        /// <param name="state">The conversion state.</param>
        void UpdateProjectConversionState(string project, ProjectSqlConversionState state);

        /// <summary>
        /// Migrates a project db when the db is already open
        /// </summary>
        Task MigrateProjectDb(string projectname);

        /// <summary>
        /// Performs the transformation of a project on disk xml file to SQLite.
        /// </summary>
        /// <param name="projectname">The project name.</param>
        Task TransformXMLtoSQL(string projectname);
        #endregion
    }
    #endregion
}
