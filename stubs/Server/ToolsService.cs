// Telephony-server stand-in (stubs/Server): stands in for the customer-card web service (IToolsService of
// CallView/src/CallCenterService, only OCM_ClientInfo), hosted by TelephonyServer on loopback. The phone is
// looked up in a small data file: a CSV (';') whose first field is the phone, and whose header names the columns
// of the answer's one table "Client" (the group names of the fields map).
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Server
{
    [DataContract(Name = "ResultStatus", Namespace = "http://schemas.datacontract.org/2004/07/CallView.CallCenterService")]
    public class ResultStatus
    {
        [DataMember] public int Code { get; set; }
        [DataMember] public DataSet Data { get; set; }
    }

    [ServiceContract(Name = "IToolsService", Namespace = "http://tempuri.org/")]
    public interface IToolsService
    {
        [OperationContract(Action = "http://tempuri.org/IToolsService/OCM_ClientInfo", ReplyAction = "http://tempuri.org/IToolsService/OCM_ClientInfoResponse")]
        ResultStatus OCM_ClientInfo(string PhoneNumber);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ToolsService : IToolsService
    {
        private string dataFile;

        public ToolsService(string dataFile)
        {
            this.dataFile = dataFile;
        }

        /// <summary>Code 0 with the client's row when the phone (its digits) is in the file, else Code 1 and no data.</summary>
        public ResultStatus OCM_ClientInfo(string PhoneNumber)
        {
            string digits = new string((PhoneNumber ?? "").Where(char.IsDigit).ToArray());
            string[] lines = File.ReadAllLines(dataFile);
            string[] header = lines[0].Split(';');
            string[] row = lines.Skip(1).Select(l => l.Split(';')).FirstOrDefault(f => f[0] == digits);
            if (row == null || digits.Length == 0) return new ResultStatus { Code = 1 };

            DataSet data = new DataSet("ResultStatus");
            DataTable client = data.Tables.Add("Client");
            foreach (string column in header.Skip(1)) client.Columns.Add(column);
            client.Rows.Add(row.Skip(1).Take(header.Length - 1).ToArray());
            return new ResultStatus { Code = 0, Data = data };
        }
    }
}
