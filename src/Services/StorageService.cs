using System;
using System.IO;
using System.Text.Json;
using FenceLite.Models;

namespace FenceLite.Services
{
    /// <summary>상태를 %AppData%\FenceLite 아래 JSON 파일로 읽고 쓰며, 레이아웃 백업을 그 옆에 둡니다.</summary>
    public class StorageService
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };

        public string DataDirectory
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenceLite");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        private string StatePath => Path.Combine(DataDirectory, "fences.json");
        private string BackupPath => Path.Combine(DataDirectory, "fences.backup.json");

        public AppState Load() => Read(StatePath) ?? new AppState();

        public void Save(AppState state) => Write(StatePath, state);

        public void WriteBackup(AppState state) => Write(BackupPath, state);

        /// <summary>백업 파일이 없으면 null</summary>
        public AppState ReadBackup() => Read(BackupPath);

        private static AppState Read(string path)
        {
            if (!File.Exists(path)) return null;
            return JsonSerializer.Deserialize<AppState>(File.ReadAllText(path), Options);
        }

        private static void Write(string path, AppState state)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(state, Options));
        }
    }
}
