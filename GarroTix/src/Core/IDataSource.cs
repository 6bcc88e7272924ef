namespace GarroTix.Core
{
    /// <summary>
    /// Where the storages read and write their named XML data.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// The data of that name, or "" when there is none.
        /// </summary>
        string LoadData(string name);

        void SaveData(string name, string data);
    }
}
