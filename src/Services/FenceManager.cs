using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using FenceLite.Models;
using FenceLite.Views;

namespace FenceLite.Services
{
    /// <summary>정리함 창들을 열고 닫으며, 그 상태를 저장합니다.</summary>
    public class FenceManager
    {
        private readonly StorageService _storage;
        private readonly List<FenceWindow> _windows = new List<FenceWindow>();
        private DispatcherTimer _saveTimer;
        private int _created;

        public FenceManager(StorageService storage)
        {
            _storage = storage;
        }

        public AppState State { get; private set; } = new AppState();

        public bool Locked => State.Locked;

        public void OpenAll()
        {
            State = _storage.Load();
            foreach (var data in State.Fences) Open(data);
        }

        // ---------------- 저장 ----------------

        public void SaveNow()
        {
            _saveTimer?.Stop();
            _storage.Save(State);
        }

        /// <summary>슬라이더나 이동처럼 연달아 오는 변경을 잠시 뒤 한 번의 저장으로 묶음</summary>
        public void SaveSoon()
        {
            if (_saveTimer == null)
            {
                _saveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                _saveTimer.Tick += (s, e) => SaveNow();
            }
            _saveTimer.Stop();
            _saveTimer.Start();
        }

        // ---------------- 만들기 / 지우기 ----------------

        public void CreateFence()
        {
            var area = SystemParameters.WorkArea;
            // 연달아 만든 정리함이 정확히 겹치지 않도록 조금씩 비켜 놓음
            double offset = 30 * (_created++ % 10);
            var data = new FenceData { Left = area.Left + 100 + offset, Top = area.Top + 100 + offset };
            Add(data);
        }

        public void CreateFenceAt(double x, double y, double w, double h)
        {
            // 가늘게 그은 사각형도 제목줄과 크기 조절 모서리가 보이는 크기로 만듦 (모서리 드래그의 최소 크기와 같음)
            Add(new FenceData { Left = x, Top = y, Width = Math.Max(w, 100), Height = Math.Max(h, 60) });
        }

        private void Add(FenceData data)
        {
            State.Fences.Add(data);
            Open(data);
            SaveNow();
        }

        public void DeleteFence(FenceWindow window)
        {
            State.Fences.Remove(window.Data);
            window.Close();
            SaveNow();
        }

        private void Open(FenceData data)
        {
            var window = new FenceWindow(this, data);
            window.Closed += (s, e) => _windows.Remove(window);
            _windows.Add(window);
            window.Show();
        }

        /// <summary>창만 닫고 데이터는 그대로 둠</summary>
        public void CloseAll()
        {
            foreach (var window in _windows.ToList()) window.Close();
        }

        // ---------------- 전체 동작 ----------------

        public void ToggleHideAll()
        {
            bool anyShown = _windows.Any(w => w.IsVisible);
            foreach (var window in _windows)
            {
                if (anyShown) window.Hide();
                else window.Show();
            }
        }

        public void SetLocked(bool locked)
        {
            State.Locked = locked;
            foreach (var window in _windows) window.RefreshAll();
            SaveNow();
        }

        public bool BackupLayout()
        {
            if (State.Fences.Count == 0) return false;
            _storage.WriteBackup(State);
            return true;
        }

        public bool RestoreLayout()
        {
            var backup = _storage.ReadBackup();
            if (backup == null) return false;
            CloseAll();
            State.Fences = backup.Fences;
            State.Locked = backup.Locked;
            foreach (var data in State.Fences) Open(data);
            SaveNow();
            return true;
        }
    }
}
