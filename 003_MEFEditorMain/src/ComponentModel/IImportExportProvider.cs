/*
 * Exposes an array of import/export storages and one export metadata storage.
 */
namespace MEFEditor.Main.ComponentModel
{
    internal interface IImportExportProvider
    {
        ImpExpStorage[] ImpExpStorages { get; }
        ExpMetaStorage MetaStorage { get; }
    }
}
