using System;
using System.IO;
using CheckLib;
using Xunit;

// Setting XDG_CONFIG_HOME while another test reads the environment (Xlib reads DISPLAY) is unsafe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Under Mono the application-data folder follows XDG_CONFIG_HOME, so each test points it at
    // a fresh temporary folder and never touches the real user's flag.
    public class BlockTests : IDisposable
    {
        private string configHome;

        private string blockFolder;

        private string blockFile;

        public BlockTests()
        {
            configHome = Path.Combine(Path.GetTempPath(), "blocktests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(configHome);
            // xUnit builds a new instance for each test, so every test gets its own empty config
            // home, and it is set before any Block call reads it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            // The test expects Block to keep its flag in a folder named Solneno under the
            // application-data folder.
            blockFolder = Path.Combine(configHome, "Solneno");
            blockFile = Path.Combine(blockFolder, Block.BLOCK_STATUS_FILE_NAME);
        }

        public void Dispose()
        {
            // The recursive delete also removes the Solneno folder and the marker inside it.
            Directory.Delete(configHome, true);
        }

        [Fact]
        public void SetBlockStatus_CreatesEmptyMarkerInSolnenoFolder_AndRepeatKeepsIt()
        {
            Block.SetBlockStatus();

            Assert.True(Directory.Exists(blockFolder));
            Assert.True(File.Exists(blockFile));
            // The marker is written empty; only whether the file exists carries the flag.
            Assert.Equal(0, new FileInfo(blockFile).Length);

            Block.SetBlockStatus();

            Assert.True(File.Exists(blockFile));
            Assert.True(Block.GetBlockStatus());
        }

        [Fact]
        public void GetBlockStatus_FollowsTheMarkerFile()
        {
            // The config home is new, so no flag exists yet.
            Assert.False(Block.GetBlockStatus());

            Directory.CreateDirectory(blockFolder);
            File.WriteAllText(blockFile, "");

            Assert.True(Block.GetBlockStatus());
        }

        [Fact]
        public void RemoveBlockStatus_ClearsFlag_AndDoesNotThrowWithoutOne()
        {
            // Removing when no flag exists must not throw, both before any flag is set and after
            // one is cleared.
            Block.RemoveBlockStatus();

            Block.SetBlockStatus();
            Block.RemoveBlockStatus();

            Assert.False(File.Exists(blockFile));
            Assert.False(Block.GetBlockStatus());

            Block.RemoveBlockStatus();
        }
    }
}
