using System;
using System.Data;

namespace AccessUtils
{
    /// <summary>
    /// The tables in which every terminal driver hands users, fingers and movements to the product
    /// </summary>
    public static class AccessUtils
    {
        /// <summary>
        /// Users: one row a user, with the user's fingers, faces and palms as tables
        /// </summary>
        public static DataTable GenerateUserInformationTable()
        {
            DataTable dt = new DataTable("Users");
            dt.Columns.Add("EnrollNumber", typeof(uint));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Password", typeof(string));
            dt.Columns.Add("Privilege", typeof(int));
            dt.Columns.Add("Enabled", typeof(bool));
            dt.Columns.Add("CardNumber", typeof(string));
            dt.Columns.Add("Fingers", typeof(DataTable));
            dt.Columns.Add("HasAccess", typeof(bool));
            dt.Columns.Add("CustomID", typeof(int));
            dt.Columns.Add("Faces", typeof(DataTable));
            dt.Columns.Add("Palms", typeof(DataTable));
            return dt;
        }

        /// <summary>
        /// Fingers: one row a finger template
        /// </summary>
        public static DataTable GenerateFingerTable()
        {
            DataTable dt = new DataTable("Fingers");
            dt.Columns.Add("FingerIndex", typeof(int));
            dt.Columns.Add("Template", typeof(string));
            dt.Columns.Add("TemplateSize", typeof(int));
            dt.Columns.Add("TemplateBytes", typeof(byte[]));
            return dt;
        }

        /// <summary>
        /// Movements: one row a punch
        /// </summary>
        public static DataTable GenerateGeneralLogTable()
        {
            DataTable dt = new DataTable("Movements");
            dt.Columns.Add("EnrollNumber", typeof(string));
            dt.Columns.Add("VerifyMode", typeof(int));
            dt.Columns.Add("InOutMode", typeof(int));
            dt.Columns.Add("WorkCode", typeof(int));
            dt.Columns.Add("DateTime", typeof(DateTime));
            dt.Columns.Add("Card", typeof(string));
            dt.Columns.Add("TnAEvent", typeof(int));
            return dt;
        }
    }
}
