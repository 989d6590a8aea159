using System.IO;
using TitleBlock.Project;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TitleBlock.Tests
{
    public class ProjectFileTests
    {
        [Fact]
        public void InvalidJsonIsLoggedAndLeavesTheProjectInvalid()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".tbproj");
            File.WriteAllText(path, "{ not json");
            var project = new TitleBlockProjectFile(path);
            Assert.False(project.IsValid);
            Assert.Contains("Invalid", project.LastExceptionMessage);
        }

        [Fact]
        public void ModeFollowsThePwPrefix()
        {
            Assert.Equal(ProjectMode.Type.ProjectWise, ProjectMode.GetFromPath("pw://server:ds/Documents/A/p.tbproj"));
            Assert.Equal(ProjectMode.Type.FileSystem, ProjectMode.GetFromPath("/tmp/p.tbproj"));
        }
    }
}
