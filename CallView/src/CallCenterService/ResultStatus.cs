namespace CallView.CallCenterService {
    /// <summary>
    /// The web service's reply: Code 0 is success, Data holds the result tables.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ResultStatus")]
    public partial class ResultStatus {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Code { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Data.DataSet Data { get; set; }
    }
}
