using System;

namespace ZalriRex.Data
{
    /// <summary>
    /// Permissions granted to a database role on an object, as flags; the combined names are the
    /// unions of the plain ones.
    /// </summary>
    [Flags]
    public enum DbPermission
    {
        None = 0,
        Select = 0x01,
        Insert = 0x02,
        Update = 0x04,
        Delete = 0x08,
        Execute = 0x10,
        References = 0x20,
        SelectOverride = 0x40,
        Grant = 0x80,

        Read = Select,
        ExecStoredProc = Execute,
        SelectUpdate = Select | Update,
        InsertUpdateDelete = Insert | Update | Delete,
        InsertDeleteUpdate = InsertUpdateDelete,
        SelectInsertUpdateDelete = Select | Insert | Update | Delete,
        SelectInsertDeleteUpdate = SelectInsertUpdateDelete,
        SelectDeleteInsertUpdateData = SelectInsertUpdateDelete,
        SelectDataAndExecSps = Select | Execute,
        SelectInsertUpdateDeleteExecute = SelectInsertUpdateDelete | Execute,
        FullControl = SelectInsertUpdateDelete | Execute | References,
        Full = FullControl,
        ApplicationsAll = FullControl,
        ConfigurationAll = FullControl,
    }
}
