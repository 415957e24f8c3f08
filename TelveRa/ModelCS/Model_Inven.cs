/*
 * A plain data holder for one inventory record: location, product name and code, four quantities
 * with their worker names, two work dates, a server quantity, and barcode, category, brand, shape
 * and search fields. All values are set through a single constructor and stay mutable through
 * public setters afterwards.
 */
namespace TelveRa.ModelCS
{
    public class Model_Inven
    {
        public string M_Idx { get; set; }
        public string M_Location { get; set; }
        /// <summary>
        /// Integer quantities default to 0, so a zero here cannot tell an unset value from a real
        /// count of zero.
        /// </summary>
        public int M_Q1 { get; set; }
        public string M_Prodname { get; set; }
        public string M_Prodcode { get; set; }
        public int M_Q2 { get; set; }
        public int M_Q3 { get; set; }
        public string M_Worker1 { get; set; }
        public string M_Worker2 { get; set; }
        public string M_Worker3 { get; set; }
        /// <summary>
        /// Work dates are held as raw strings; nothing here parses or validates their format.
        /// </summary>
        public string M_WorkDate3 { get; set; }
        public int M_ServerQ { get; set; }
        public int M_Q4 { get; set; }
        public string M_Worker4 { get; set; }
        public string M_WorkDate4 { get; set; }
        public string M_Barcode { get; set; }
        public string M_Speccode { get; set; }
        public string M_Maincategory { get; set; }
        public string M_Brand { get; set; }
        public string M_Shape { get; set; }
        public string M_SearchStr { get; set; }
        /// <summary>
        /// Every parameter is optional, so callers can pass any subset by name; for example new
        /// Model_Inven(p_idx: "1", p_q1: 5) leaves M_Prodname null and M_Q2 at 0.
        /// </summary>
        public Model_Inven(string p_idx = null, string p_location = null, int p_q1 = 0, string p_prodname = null,
            string p_prodcode = null, int p_q2 = 0, int p_q3 = 0, string p_worker1 = null, string p_worker2 = null,
            string p_worker3 = null, string p_workdate3 = null, int p_serverq = 0, int p_q4 = 0, string p_worker4 = null,
            string p_workdate4 = null, string p_barcode = null, string p_speccode = null,
            string p_maincategory = null, string p_brand = null, string p_shape = null, string p_searchstr = null)
        {
            M_Idx = p_idx;
            M_Location = p_location;
            M_Q1 = p_q1;
            M_Prodname = p_prodname;
            M_Prodcode = p_prodcode;
            M_Q2 = p_q2;
            M_Q3 = p_q3;
            M_Worker1 = p_worker1;
            M_Worker2 = p_worker2;
            M_Worker3 = p_worker3;
            M_WorkDate3 = p_workdate3;
            M_ServerQ = p_serverq;
            M_Q4 = p_q4;
            M_Worker4 = p_worker4;
            M_WorkDate4 = p_workdate4;
            M_Barcode = p_barcode;
            M_Speccode = p_speccode;
            M_Maincategory = p_maincategory;
            M_Brand = p_brand;
            M_Shape = p_shape;
            M_SearchStr = p_searchstr;
        }

    }
}
