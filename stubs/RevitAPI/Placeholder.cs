namespace Autodesk.Revit.DB { public class ElementIdPlaceholder {} }
