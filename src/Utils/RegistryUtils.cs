using BelsaRen.Configs;
using Microsoft.Win32;

namespace BelsaRen.Utils
{
    public static class RegistryUtils
    {
        private const string UserUniqueIdName = "UserUniqueId";

        private static string KeyPath => @"Software\" + Config.Product.RegistryAppName;

        public static string GetUserUniqueId()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue(UserUniqueIdName) as string;
            }
        }

        public static void SetUserUniqueId(string id)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(UserUniqueIdName, id);
            }
        }
    }
}
