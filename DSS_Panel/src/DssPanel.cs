/*
 * Holds state shared by the partial class: dss_parms_list, DevStates and dcsList are parallel
 * lists indexed by slot number, ten per block, and dss_block_nr is the last built block, or -1
 * when none.
 */
namespace DSS_Panel
{
    public partial class DssPanel : System.Windows.Window
    {
        System.Windows.Controls.TextBox dss_nm_edit;

        /// <summary>
        /// Stays -1 until some slot's device number equals myExt.
        /// </summary>
        private int MyExt_btnTag = -1;
        private string[] cur_tag = new string[5];
        private string[] dss_parms = new string[5];
        public System.Collections.Generic.List<string[]> dss_parms_list = new System.Collections.Generic.List<string[]>();
        public System.Collections.Generic.List<string[]> pbx_dss_parms_list = new System.Collections.Generic.List<string[]>();
        private System.Collections.Generic.List<string> DevStates = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<DevCallStates> dcsList = new System.Collections.Generic.List<DevCallStates>();
        int dss_block_nr = -1;
    }
}
