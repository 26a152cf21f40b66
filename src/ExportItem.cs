/*
 * Describes one export job: a name used in messages, the SQL to run, the output file name, the
 * database to switch to, and the kind of export. ExportMenu creates these and DataHelper reads
 * them. The DatabaseOverride kind carries empty strings and only tells Program to prompt for
 * connection details instead of exporting.
 */
namespace PriraVik.Toolbox.PELVAVIO.ExpressManager.Export
{
    public class ExportItem
    {
        public enum ExportTypeEnum { AddressBook, Articles, Packages, Templates, DatabaseOverride }

        private ExportTypeEnum exportType;

        public ExportItem()
        {

        }

        public ExportItem(string name, string queryString, string fileName, string databaseName, ExportTypeEnum exportType)
        {
            this.Name = name;
            this.QueryString = queryString;
            this.FileName = fileName;
            this.DatabaseName = databaseName;
            this.ExportType = exportType;
        }

        private string name = "";
        public string Name { get { return name; } set { name = value; } }

        private string queryString = "";
        public string QueryString { get { return queryString; } set { queryString = value; } }

        private string fileName = "";
        public string FileName { get { return fileName; } set { fileName = value; } }

        private string databaseName = "";
        public string DatabaseName { get { return databaseName; } set { databaseName = value; } }

        public ExportTypeEnum ExportType { get { return exportType; } set { exportType = value; } }
    }
}
