/*
 * Decides whether a command category is permitted by looking it up in the comma-separated constant
 * PermittedCommandCategories, through one shared instance.
 */
using System;
using System.Linq;
using Lorvolin.Bus.Asx.FW.Common;

namespace Lorvolin.Bus.Asx.FW.Account
{
    /// <summary>
    /// 操作権限 (定数 PermittedCommandCategories に並ぶカテゴリを許可する)
    /// </summary>
    public class PermissionController
    {
        private static readonly PermissionController _instance = new PermissionController();

        /// <summary>インスタンス</summary>
        public static PermissionController Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// コマンドカテゴリ ("control" など) が許可されているか
        /// </summary>
        public bool QueryCommandCategory(string category)
        {
            // The constant is read on every call, and its entries are trimmed and compared
            // ignoring case, so "view, Control" permits "control".
            return ConstantManager.Instance.GetAsString("PermittedCommandCategories")
                .Split(',').Select(c => c.Trim()).Contains(category, StringComparer.OrdinalIgnoreCase);
        }
    }
}
