/*
 * Declares a managed view of the Windows Shell link (shortcut) COM interface, so .NET code can
 * read and set a shortcut's target, arguments, working directory, description, hotkey, show
 * command and icon. Each method maps to one native vtable slot after IUnknown's three, so the
 * members must stay in this exact order. Reordering or inserting one would call the wrong native
 * function. Because the methods return void, a failing HRESULT is thrown as an exception.
 */
using System;
using System.Text;

namespace MaPSetup.CodeBehind.COMRetroactive
{
    #region COM Shortcut retroactivity

    /// <summary>
    /// ComImport with this IID and the IUnknown-only layout lets the runtime cast a created shell
    /// link COM object to this interface through QueryInterface.
    /// </summary>
    [System.Runtime.InteropServices.ComImport(),
     System.Runtime.InteropServices.Guid("000214F9-0000-0000-C000-000000000046"),
     System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellLink
    {
        /// <summary>
        /// The caller allocates the StringBuilder with a capacity of at least p_cch_max_path,
        /// because the native side writes up to that many characters, terminator included.
        /// </summary>
        void GetPath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.Out()] System.Text.StringBuilder p_psz_file, int p_cch_max_path,
          IntPtr p_pfd, int p_f_flags);

        /// <summary>
        /// The returned item ID list is native memory that the caller owns and must release with
        /// CoTaskMemFree.
        /// </summary>
        void GetIDList(out IntPtr p_ppidl);

        void SetIDList(IntPtr p_pidl);

        void GetDescription([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.Out()] System.Text.StringBuilder p_psz_name,
          int p_cch_max_name);

        void SetDescription([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string p_psz_name);

        void GetWorkingDirectory([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.Out()] System.Text.StringBuilder p_psz_dir,
          int p_cch_max_path);

        void SetWorkingDirectory([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string p_psz_dir);

        void GetArguments([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.Out()] System.Text.StringBuilder p_psz_args,
          int p_cch_max_path);

        void SetArguments([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string p_psz_args);

        /// <summary>
        /// The hotkey packs the virtual key in the low byte and the modifier flags in the high
        /// byte.
        /// </summary>
        void GetHotkey(out short p_pw_hotkey);

        void SetHotkey(short p_w_hotkey);

        void GetShowCmd(out int p_pi_show_cmd);

        void SetShowCmd(int p_i_show_cmd);

        void GetIconLocation([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr), System.Runtime.InteropServices.Out()] System.Text.StringBuilder p_psz_icon_path, int p_cch_icon_path,
          out int p_pi_icon);

        void SetIconLocation([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string p_psz_icon_path, int p_i_icon);

        void SetRelativePath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string p_psz_path_rel, int p_dw_reserved);

        void Resolve(IntPtr p_hwnd, int p_f_flags);

        void SetPath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string p_psz_file);
    }

    #endregion

}
