/*
 * Checks that TOPLauncherConfig writes its fields to a file and reads them back, and that Load
 * yields null when the file is absent or cannot be parsed. The constructor gives each test a new,
 * empty temp folder as the current directory, and Dispose puts the old directory back.
 */
using System;
using System.IO;
using TOPLauncher;
using Xunit;

namespace Tests
{
    // TOPLauncherConfig uses the working directory, so these tests run alone, each in a temp folder.
    [CollectionDefinition("Working directory", DisableParallelization = true)]
    public class WorkingDirectoryCollection
    {
    }

    [Collection("Working directory")]
    public class TOPLauncherConfigTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory as it
        /// was before the constructor changes it.
        /// </summary>
        readonly string oldDir = Environment.CurrentDirectory;

        public TOPLauncherConfigTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), "toplauncher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
        }

        [Fact]
        public void SaveThenLoadGivesBackEveryField()
        {
            TOPLauncherConfig config = new TOPLauncherConfig();
            config.name = "player";
            config.password = "secret";
            config.remember = false;
            config.server = "localhost";
            config.registerLink = "http://localhost/register";
            // The folder is new, so no config file can exist before Save.
            Assert.False(TOPLauncherConfig.Exists());
            config.Save();
            Assert.True(TOPLauncherConfig.Exists());

            TOPLauncherConfig loaded = TOPLauncherConfig.Load();
            Assert.Equal("player", loaded.name);
            Assert.Equal("secret", loaded.password);
            Assert.False(loaded.remember);
            Assert.Equal("localhost", loaded.server);
            Assert.Equal("http://localhost/register", loaded.registerLink);
        }

        [Fact]
        public void LoadOfMissingOrBrokenFileReturnsNull()
        {
            Assert.Null(TOPLauncherConfig.Load());
            // The element is left unclosed, so parsing fails, and Load must give null rather than
            // throw.
            File.WriteAllText("TOPLauncherConfig.xml", "<TOPLauncherConfig><name>");
            Assert.Null(TOPLauncherConfig.Load());
        }
    }
}
