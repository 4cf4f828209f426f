/*
 * Runs the desktop fence app as a single tray-resident process. At startup it takes a named mutex,
 * and a second launch either signals the running instance through a named event or shows a notice
 * and quits. The first instance loads fences through FenceManager and then connects four inputs to
 * it: the named event, a tray menu, a desktop mouse hook whose right-drag draws a rubber band and
 * creates a fence at its bounds, and Ctrl+Alt global hotkeys on a message-only window. Callbacks
 * from the event wait, the hook and the tray are posted to the WPF dispatcher before they reach
 * the manager. OnExit tears these down and saves once more.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using FenceLite.Interop;
using FenceLite.Models;
using FenceLite.Services;
using FenceLite.Views;
using Forms = System.Windows.Forms;

namespace FenceLite
{
    public partial class App : Application
    {
        /// <summary>
        /// Held with initial ownership for the life of the first instance; a second launch detects
        /// the first by this mutex's name.
        /// </summary>
        private Mutex _mutex;
        private Forms.NotifyIcon _tray;
        private FenceManager _manager;
        private DesktopMouseHook _hook;
        private StorageService _storage;
        private RubberBandWindow _rubber;
        private System.Windows.Interop.HwndSource _hotkeySource;
        /// <summary>
        /// Ratio of screen pixels to WPF device-independent units, used to convert the hook's pixel
        /// coordinates when a right-drag ends.
        /// </summary>
        private readonly double _scale = NativeMethods.SystemScale();

        // 펜스를 새로 만드는 신호를 보내는 이름 있는 이벤트 (실행 중인 인스턴스에게 전달)
        private const string NewFenceEventName = "FenceLite_NewFence_Event_8f3a";
        /// <summary>
        /// Named, so it is shared across processes; a second launch opens it by name in
        /// SignalNewFence.
        /// </summary>
        private EventWaitHandle _newFenceEvent;
        private RegisteredWaitHandle _newFenceWait;

        // 전역 단축키 ID
        private const int HK_NEW = 1;
        private const int HK_HIDE = 2;
        private const int HK_LOCK = 3;
        private const int HK_BACKUP = 4;
        /// <summary>
        /// Kept as a field so the hotkey toggle and layout restore can refresh its check mark
        /// through SyncLockMenu.
        /// </summary>
        private Forms.ToolStripMenuItem _lockItem;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 바탕화면 우클릭 메뉴의 "새 펜스 만들기" 는 이 인자로 실행됨 → 이미 실행 중이면 바로 신호만 보냄
            bool wantsNewFence = e.Args.Contains("--new-fence");

            // 단일 실행 인스턴스
            bool created;
            // initiallyOwned is true, so created is false only when another process already owns
            // this name; that instance keeps running and this one shuts down right away.
            _mutex = new Mutex(true, "FenceLite_SingleInstance_8f3a", out created);
            if (!created)
            {
                if (wantsNewFence)
                {
                    SignalNewFence();
                }
                else
                {
                    System.Windows.MessageBox.Show("FenceLite가 이미 실행 중입니다.", "FenceLite",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                Shutdown();
                return;
            }

            _storage = new StorageService();
            _manager = new FenceManager(_storage);
            _manager.OpenAll();
            _manager.SaveNow();

            // SetupTray must come after the manager exists because the lock and quick-hide check
            // marks are read from it, and AutoInstallDesktopMenu also reads and saves manager
            // state.
            SetupNewFenceSignal();
            SetupTray();
            SetupHook();
            SetupHotkeys();
            AutoInstallDesktopMenu();

            // "--new-fence" 인자로 실행되었으면 새 펜스를 만듦
            if (wantsNewFence)
                _manager.CreateFence();
        }

        // ---------------- 새 펜스 신호 (단일 인스턴스에서 수신) ----------------

        private void SetupNewFenceSignal()
        {
            // With auto-reset, two Sets that land before the wait consumes the first one collapse
            // into a single new fence.
            _newFenceEvent = new EventWaitHandle(false, EventResetMode.AutoReset, NewFenceEventName);
            // A timeout of -1 waits forever, and executeOnlyOnce false re-arms the wait, so each
            // signal runs the callback on a thread-pool thread; BeginInvoke moves CreateFence onto
            // the UI thread.
            _newFenceWait = ThreadPool.RegisterWaitForSingleObject(_newFenceEvent,
                (state, timedOut) =>
                {
                    Dispatcher.BeginInvoke(new Action(() => _manager?.CreateFence()));
                }, null, -1, false);
        }

        /// <summary>실행 중인 FenceLite 인스턴스에 "새 펜스 만들기" 신호를 보냄</summary>
        private static void SignalNewFence()
        {
            // If no running instance has created the event yet, OpenExisting throws and the signal
            // is silently dropped.
            try { EventWaitHandle.OpenExisting(NewFenceEventName).Set(); } catch { }
        }

        // ---------------- 설치 ----------------

        /// <summary>
        /// 바탕화면 우클릭 메뉴는 최초 1회만 자동 등록합니다.
        /// 이후에는 사용자가 트레이 메뉴에서 켜고 끌 수 있고, 그 선택을 존중합니다.
        /// </summary>
        private void AutoInstallDesktopMenu()
        {
            if (_manager == null) return;
            // The saved flag decides this, not the current registration. Once the flag is true,
            // whether it was set here or by the tray toggle, startup never registers the menu
            // again, so a user's unregistration survives restarts.
            if (!_manager.State.DesktopMenuInstalled)
            {
                DesktopMenuRegistration.Register();
                _manager.State.DesktopMenuInstalled = true;
                _manager.SaveNow();
            }
        }

        // ---------------- 마우스 후킹 ----------------

        private void SetupHook()
        {
            _hook = new DesktopMouseHook();
            _hook.DoubleClicked += () =>
            {
                // Double-click hiding acts only when the saved option is on; a null manager or
                // state counts as off.
                if (_manager?.State?.QuickHideEnabled == true)
                    Dispatcher.BeginInvoke(new Action(() => _manager.ToggleHideAll()));
            };
            _hook.RightDragStart += (x, y) =>
            {
                // BeginInvoke queues work in order, so a Move posted after a Start finds the
                // window that the Start created.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_rubber == null) _rubber = new RubberBandWindow();
                    // Starts as a 1x1 rectangle at the press point, and later moves resize it to
                    // the dragged bounds.
                    _rubber.SetBoundsPx(x, y, 1, 1);
                    _rubber.Show();
                }));
            };
            _hook.RightDragMove += (x, y, w, h) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_rubber == null) return;
                    _rubber.SetBoundsPx(x, y, w, h);
                    if (!_rubber.IsVisible) _rubber.Show();
                }));
            };
            _hook.RightDragEnd += (x, y, w, h) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Hook coordinates are physical pixels, and dividing by _scale gives DIPs. For
                    // example, at scale 1.5 a drag starting at x=300 with width 450 becomes a
                    // fence at x=200 with width 300.
                    _rubber?.Hide();
                    // 화면 픽셀 → WPF DIP(1/96) 단위로 변환해 펜스 생성
                    _manager?.CreateFenceAt(x / _scale, y / _scale, w / _scale, h / _scale);
                }));
            };
            _hook.Install();
        }

        // ---------------- 전역 단축키 ----------------

        private void SetupHotkeys()
        {
            // A message-only window (parent HWND_MESSAGE) is invisible and exists only to receive
            // WM_HOTKEY for the registrations below.
            var p = new System.Windows.Interop.HwndSourceParameters("FenceLiteHotkeys")
            {
                Width = 0, Height = 0,
                ParentWindow = new IntPtr(-3) /* HWND_MESSAGE */
            };
            _hotkeySource = new System.Windows.Interop.HwndSource(p);
            _hotkeySource.AddHook(HotkeyProc);

            // NoRepeat stops a held key combination from firing repeatedly.
            uint mods = 0x0002 /*Ctrl*/ | 0x0001 /*Alt*/ | 0x4000 /*NoRepeat*/;
            // These IDs are the ones HotkeyProc switches on and OnExit unregisters, so all three
            // places must stay in step.
            var h = _hotkeySource.Handle;
            NativeMethods.RegisterHotKey(h, HK_NEW, mods, 0x4E /*N*/);
            NativeMethods.RegisterHotKey(h, HK_HIDE, mods, 0x48 /*H*/);
            NativeMethods.RegisterHotKey(h, HK_LOCK, mods, 0x4C /*L*/);
            NativeMethods.RegisterHotKey(h, HK_BACKUP, mods, 0x42 /*B*/);
        }

        private IntPtr HotkeyProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0312 /* WM_HOTKEY */)
            {
                // wParam carries the ID given to RegisterHotKey; any other ID falls through and
                // leaves handled false.
                switch (wParam.ToInt32())
                {
                    case HK_NEW: _manager?.CreateFence(); handled = true; break;
                    case HK_HIDE: _manager?.ToggleHideAll(); handled = true; break;
                    case HK_LOCK:
                        // Flips the current lock, treating a missing manager as unlocked, then
                        // syncs the tray check because the hotkey path does not touch the menu
                        // item.
                        _manager?.SetLocked(!(_manager?.Locked ?? false));
                        SyncLockMenu();
                        handled = true;
                        break;
                    case HK_BACKUP: BackupLayout(); handled = true; break;
                }
            }
            return IntPtr.Zero;
        }

        // ---------------- 트레이 ----------------

        private void SetupTray()
        {
            _tray = new Forms.NotifyIcon
            {
                Icon = LoadTrayIcon(),
                Visible = true,
                Text = "FenceLite — 바탕화면 정리"
            };

            var menu = new Forms.ContextMenuStrip();
            menu.Items.Add("새 정리함\tCtrl+Alt+N", null, (s, e) => Dispatcher.Invoke(() => _manager?.CreateFence()));
            menu.Items.Add("정리함 숨기기/보이기\tCtrl+Alt+H", null, (s, e) => Dispatcher.Invoke(() => _manager?.ToggleHideAll()));
            // CheckOnClick flips Checked before Click runs, so the handler reads the new state and
            // does not toggle again.
            _lockItem = new Forms.ToolStripMenuItem("위치 잠금\tCtrl+Alt+L")
            {
                CheckOnClick = true,
                Checked = _manager?.Locked ?? false
            };
            _lockItem.Click += (s, e) => Dispatcher.Invoke(() => _manager?.SetLocked(_lockItem.Checked));
            menu.Items.Add(_lockItem);

            // Starts checked when there is no manager. Each click stores the option in state and
            // schedules a save.
            var quickHideItem = new Forms.ToolStripMenuItem("바탕화면 더블클릭으로 숨기기")
            {
                CheckOnClick = true,
                Checked = _manager?.State.QuickHideEnabled ?? true
            };
            quickHideItem.Click += (s, e) => Dispatcher.Invoke(() =>
            {
                if (_manager != null)
                {
                    _manager.State.QuickHideEnabled = quickHideItem.Checked;
                    _manager.SaveSoon();
                }
            });
            menu.Items.Add(quickHideItem);

            var desktopMenuItem = new Forms.ToolStripMenuItem("바탕화면 우클릭 메뉴 등록")
            {
                CheckOnClick = true,
                Checked = DesktopMenuRegistration.IsRegistered()
            };
            desktopMenuItem.Click += (s, e) => Dispatcher.Invoke(() =>
            {
                if (desktopMenuItem.Checked) DesktopMenuRegistration.Register();
                else DesktopMenuRegistration.Unregister();
                // The flag is set whichever way the user toggles, so AutoInstallDesktopMenu will
                // not register the menu again after the user turns it off.
                if (_manager != null) { _manager.State.DesktopMenuInstalled = true; _manager.SaveSoon(); }
            });
            menu.Items.Add(desktopMenuItem);

            menu.Items.Add(new Forms.ToolStripSeparator());
            menu.Items.Add("레이아웃 백업\tCtrl+Alt+B", null, (s, e) => Dispatcher.Invoke(BackupLayout));
            menu.Items.Add("레이아웃 복원", null, (s, e) => Dispatcher.Invoke(RestoreLayout));
            menu.Items.Add(new Forms.ToolStripSeparator());
            menu.Items.Add("도움말 (사용법)", null, (s, e) => Dispatcher.Invoke(ShowHelp));
            menu.Items.Add("데이터 폴더 열기", null, (s, e) =>
            {
                // A missing storage service gives an empty path, and any launch failure is
                // swallowed.
                try { Process.Start(new ProcessStartInfo { FileName = _storage?.DataDirectory ?? "", UseShellExecute = true }); }
                catch { }
            });
            menu.Items.Add("종료", null, (s, e) => Dispatcher.Invoke(Shutdown));

            _tray.ContextMenuStrip = menu;
            _tray.MouseDoubleClick += (s, e) => Dispatcher.Invoke(() => _manager?.CreateFence());
        }

        private void SyncLockMenu()
        {
            if (_lockItem != null && _manager != null) _lockItem.Checked = _manager.Locked;
        }

        private void BackupLayout()
        {
            // A null manager counts as a failed backup and shows the nothing-to-back-up balloon.
            bool ok = _manager?.BackupLayout() ?? false;
            _tray?.ShowBalloonTip(2000, "FenceLite",
                ok ? "현재 레이아웃을 백업했습니다." : "백업할 데이터가 없습니다.",
                Forms.ToolTipIcon.Info);
        }

        private void RestoreLayout()
        {
            if (_manager == null) return;
            var r = System.Windows.MessageBox.Show(
                "백업된 레이아웃으로 되돌릴까요?\n현재 배치는 사라집니다.",
                "FenceLite", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (r != MessageBoxResult.Yes) return;
            bool ok = _manager.RestoreLayout();
            // The lock state is read again after the restore so the tray check matches whatever
            // the manager now reports.
            SyncLockMenu();
            _tray?.ShowBalloonTip(2000, "FenceLite",
                ok ? "레이아웃을 복원했습니다." : "백업 파일이 없습니다.",
                Forms.ToolTipIcon.Info);
        }

        private static void ShowHelp()
        {
            System.Windows.MessageBox.Show(
                "FenceLite 사용법\n\n" +
                "● 펜스 만들기\n" +
                "   - 바탕화면 빈 곳에서 마우스 오른쪽 버튼으로 드래그\n" +
                "   - 트레이 아이콘 더블클릭 / 우클릭 → 새 정리함\n\n" +
                "● 항목 담기 : 파일·폴더·바로가기를 펜스로 드래그\n" +
                "● 실행 : 아이콘 더블클릭\n" +
                "● 이동/크기 : 제목줄 드래그 / 우하단 모서리 드래그\n" +
                "● 말아올리기 : 제목줄 더블클릭\n" +
                "● 이름·색상·투명도·아이콘 크기 : 제목줄 우클릭 메뉴\n\n" +
                "● 단축키 (전역)\n" +
                "   Ctrl+Alt+N : 새 정리함\n" +
                "   Ctrl+Alt+H : 전체 숨기기/보이기\n" +
                "   Ctrl+Alt+L : 위치 잠금 토글\n" +
                "   Ctrl+Alt+B : 레이아웃 백업\n" +
                "   바탕화면 빈 곳 더블클릭 : 전체 숨기기/보이기\n\n" +
                "● 바탕화면 우클릭 → '새 정리함 만들기' 로도 생성\n" +
                "   (트레이 메뉴에서 등록/해제 가능)",
                "FenceLite 도움말", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private static System.Drawing.Icon LoadTrayIcon()
        {
            // exe에 포함된 아이콘을 우선 사용
            try
            {
                // Prefers the executable's own icon. A missing path, a null result or an exception
                // falls back to the stock application icon.
                string exe = Environment.ProcessPath;
                if (!string.IsNullOrEmpty(exe))
                {
                    var ico = System.Drawing.Icon.ExtractAssociatedIcon(exe);
                    if (ico != null) return ico;
                }
            }
            catch { }
            return System.Drawing.SystemIcons.Application;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Any exception skips the remaining cleanup steps, but it is swallowed so base.OnExit
            // still runs.
            try
            {
                // Hotkeys are unregistered while the window handle is still valid, before the
                // source is disposed.
                if (_hotkeySource != null)
                {
                    var h = _hotkeySource.Handle;
                    NativeMethods.UnregisterHotKey(h, HK_NEW);
                    NativeMethods.UnregisterHotKey(h, HK_HIDE);
                    NativeMethods.UnregisterHotKey(h, HK_LOCK);
                    NativeMethods.UnregisterHotKey(h, HK_BACKUP);
                    _hotkeySource.Dispose();
                }
                // Stops the thread-pool wait before disposing the event it waits on.
                _newFenceWait?.Unregister(null);
                _newFenceEvent?.Dispose();
                // State is saved before the fences are closed.
                _manager?.SaveNow();
                _manager?.CloseAll();
                _hook?.Dispose();
                _rubber?.Close();
                if (_tray != null) { _tray.Visible = false; _tray.Dispose(); }
                _mutex?.ReleaseMutex();
                _mutex?.Dispose();
            }
            catch { }
            base.OnExit(e);
        }
    }
}
