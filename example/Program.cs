/*
 * Builds a mission with one marker per template name given after the first argument, then exports
 * its template counts into the workbook whose path is the first argument.
 */
using MissionEditor;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Mission mission = new Mission();
            for (int i = 1; i < args.Length; i++)
            {
                mission.MarkerManager.Markers.Add(new Marker { EntityTemplate = new EntityTemplate { Name = new Name { Text = args[i] } } });
            }
            ExcelExporter.ExcelExporter.ExportTemplatesCounts(args[0], mission, true);
        }
    }
}
