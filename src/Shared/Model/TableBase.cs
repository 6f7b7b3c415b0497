namespace Shared.Model
{
    /// <summary>
    /// Base of every row type the DataTables helper pages through.
    /// </summary>
    public class TableBase
    {
        public virtual string Id { get; set; }
    }
}
