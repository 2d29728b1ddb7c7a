// Stand-in for Revit's Autodesk.Revit.DB.Element: the base of every element a stand-in document holds.
namespace Autodesk.Revit.DB
{
    public partial class Element : IDisposable
    {
        private string m_name = string.Empty;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public string UniqueId { get; internal set; } = Guid.NewGuid().ToString();
        public virtual string Name { get => m_name; set => m_name = value ?? string.Empty; }
        public void Dispose() { }
    }
}
