using System;
using Microsoft.Win32;

namespace FenceLite.Services
{
    /// <summary>바탕화면 우클릭 메뉴의 "새 정리함 만들기" 항목 (현재 사용자만)</summary>
    public static class DesktopMenuRegistration
    {
        private const string KeyPath = @"Software\Classes\DesktopBackground\Shell\FenceLite";

        public static void Register()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            using (var command = key.CreateSubKey("command"))
            {
                key.SetValue("", "새 정리함 만들기");
                command.SetValue("", $"\"{Environment.ProcessPath}\" --new-fence");
            }
        }

        public static void Unregister() => Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);

        public static bool IsRegistered()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
                return key != null;
        }
    }
}
