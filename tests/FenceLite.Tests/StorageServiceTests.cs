using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using FenceLite.Models;
using FenceLite.Services;
using Xunit;

namespace FenceLite.Tests
{
    // Linux의 .NET은 ApplicationData를 호출마다 XDG_CONFIG_HOME에서 읽으므로 테스트마다 임시 폴더를 가리킴
    public class StorageServiceTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "fencelite-" + Guid.NewGuid().ToString("N"));

        public StorageServiceTests()
        {
            // GetFolderPath는 없는 폴더에 빈 문자열을 주므로 먼저 만듦
            Directory.CreateDirectory(_home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
        }

        public void Dispose()
        {
            if (Directory.Exists(_home)) Directory.Delete(_home, true);
        }

        private static AppState TwoFences()
        {
            return new AppState
            {
                Locked = true,
                QuickHideEnabled = false,
                DesktopMenuInstalled = true,
                Fences = new List<FenceData>
                {
                    new FenceData
                    {
                        Title = "문서", Left = 40, Top = 60.5, Width = 400, Height = 300, RolledUp = true,
                        Color = "#1E3A5F", Opacity = 0.5, IconSize = 48, ShowTitleBar = false, ShowLabels = false, ShowBorder = true,
                        Items = new List<string> { @"C:\Users\me\Desktop\보고서.docx", @"C:\Users\me\Desktop\사진" },
                    },
                    new FenceData { Title = "게임", Left = 500, Items = new List<string> { @"C:\Users\me\Desktop\게임.lnk" } },
                },
            };
        }

        [Fact]
        public void SavedStateLoadsBackWhole()
        {
            var state = TwoFences();
            new StorageService().Save(state);

            var loaded = new StorageService().Load();

            Assert.Equal(JsonSerializer.Serialize(state), JsonSerializer.Serialize(loaded));
            Assert.True(File.Exists(Path.Combine(_home, "FenceLite", "fences.json")));
        }

        [Fact]
        public void LoadWithoutFileGivesDefaults()
        {
            var state = new StorageService().Load();

            Assert.Empty(state.Fences);
            Assert.False(state.Locked);
            Assert.True(state.QuickHideEnabled);
            Assert.False(state.DesktopMenuInstalled);
        }

        [Fact]
        public void BackupKeepsBackedUpLayout()
        {
            var storage = new StorageService();
            Assert.Null(storage.ReadBackup());

            var state = TwoFences();
            storage.WriteBackup(state);
            state.Fences.RemoveAt(0);
            state.Locked = false;
            storage.Save(state);

            var backup = storage.ReadBackup();
            Assert.Equal(2, backup.Fences.Count);
            Assert.Equal("문서", backup.Fences[0].Title);
            Assert.True(backup.Locked);
            Assert.Single(storage.Load().Fences);
        }
    }
}
