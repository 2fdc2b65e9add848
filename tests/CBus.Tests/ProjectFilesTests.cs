using System.IO.Compression;
using System.Reactive.Linq;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Services;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// Export and import of a project: the stand-in keeps each project as &lt;Name&gt;/&lt;Name&gt;.db in its projects
/// folder, the folder that ProjectViewModel's Export zips and ProjectsViewModel's Import unpacks into.
/// </summary>
public sealed class ProjectFilesTests : JobTestBase
{
    [Fact]
    public async Task ExportedProjectImportsBackAndOpensWithItsNetworks()
    {
        var networks = await OpenProjectWithNetworkAsync();
        var projects = Get<IProjectService>();
        await projects.CloseCurrentProjectAsync();
        using var list = ProjectsViewModel.GetInstance(projectsvc: projects, schedulersvc: Get<ISchedulerService>());
        var exportfolder = Directory.CreateTempSubdirectory("CBus.Export.").FullName;
        try
        {
            // Export once its save dialog has given the file: the project's folder, zipped.
            var filename = Path.Combine(exportfolder, "Home_" + DateTime.Now.ToString("yyyyMMdd") + ".c2z");
            ZipFile.CreateFromDirectory(Path.Combine(projectsfolder, "Home"), filename);

            // Delete, once confirmed.
            await projects.DeleteProjectAsync("Home");
            Assert.False(Directory.Exists(Path.Combine(projectsfolder, "Home")));
            Assert.DoesNotContain(await projects.GetProjectsAsync(), p => p.Name == "Home");

            // Import once its open dialog has given the file: a .zip copy, unpacked into the folder named after its
            // .db entry (the program joins that name with Windows' "\"), then the list refreshed.
            var path = Path.ChangeExtension(filename, ".zip");
            File.Copy(filename, path, true);
            using (var archive = ZipFile.OpenRead(path))
            {
                var targetpath = Path.Combine(projectsfolder, Path.GetFileNameWithoutExtension(archive.Entries.Single(e => e.FullName.EndsWith(".db")).Name));
                Assert.False(Directory.Exists(targetpath));
                ZipFile.ExtractToDirectory(path, targetpath);
            }

            await list.Refresh.Execute();
            for (var i = 0; i < 50 && !list.Projects.Any(p => p.Name == "Home"); i++) await Task.Delay(100);
            var row = Assert.Single(list.Projects, p => p.Name == "Home");
            Assert.Equal("Test house", row.Description);

            Assert.Equal("Home", await row.Open.Execute());
            Assert.Equal("Home", projects.CurrentProject.Name);
            var network = Assert.Single(await networks.LoadNetworksAsync());
            Assert.Equal((254, "Main"), (network.Address, network.TagName));
        }
        finally
        {
            Directory.Delete(exportfolder, true);
        }
    }
}
