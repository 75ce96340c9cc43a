namespace CallView.CallCenterService {
    /// <summary>
    /// Defines the <see cref="ToolsServiceClient" />
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ToolsServiceClient : System.ServiceModel.ClientBase<CallView.CallCenterService.IToolsService>, CallView.CallCenterService.IToolsService {
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsServiceClient"/> class.
        /// </summary>
        public ToolsServiceClient() {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsServiceClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">The endpointConfigurationName<see cref="string"/></param>
        public ToolsServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsServiceClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">The endpointConfigurationName<see cref="string"/></param>
        /// <param name="remoteAddress">The remoteAddress<see cref="string"/></param>
        public ToolsServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsServiceClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">The endpointConfigurationName<see cref="string"/></param>
        /// <param name="remoteAddress">The remoteAddress<see cref="System.ServiceModel.EndpointAddress"/></param>
        public ToolsServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsServiceClient"/> class.
        /// </summary>
        /// <param name="binding">The binding<see cref="System.ServiceModel.Channels.Binding"/></param>
        /// <param name="remoteAddress">The remoteAddress<see cref="System.ServiceModel.EndpointAddress"/></param>
        public ToolsServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// The MergePDF
        /// </summary>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <param name="InputFiles">The InputFiles<see cref="string[]"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus MergePDF(string OutputFile, string[] InputFiles) {
            return base.Channel.MergePDF(OutputFile, InputFiles);
        }
        
        /// <summary>
        /// The MergePDFAsync
        /// </summary>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <param name="InputFiles">The InputFiles<see cref="string[]"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> MergePDFAsync(string OutputFile, string[] InputFiles) {
            return base.Channel.MergePDFAsync(OutputFile, InputFiles);
        }
        
        /// <summary>
        /// The SendEmail
        /// </summary>
        /// <param name="Mail">The Mail<see cref="string"/></param>
        /// <param name="FileNameAttachment">The FileNameAttachment<see cref="string"/></param>
        /// <param name="FileNameEmbedded">The FileNameEmbedded<see cref="string"/></param>
        /// <param name="Message">The Message<see cref="string"/></param>
        /// <param name="Subject">The Subject<see cref="string"/></param>
        /// <param name="IsBodyHtml">The IsBodyHtml<see cref="bool"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus SendEmail(string Mail, string FileNameAttachment, string FileNameEmbedded, string Message, string Subject, bool IsBodyHtml) {
            return base.Channel.SendEmail(Mail, FileNameAttachment, FileNameEmbedded, Message, Subject, IsBodyHtml);
        }
        
        /// <summary>
        /// The SendEmailAsync
        /// </summary>
        /// <param name="Mail">The Mail<see cref="string"/></param>
        /// <param name="FileNameAttachment">The FileNameAttachment<see cref="string"/></param>
        /// <param name="FileNameEmbedded">The FileNameEmbedded<see cref="string"/></param>
        /// <param name="Message">The Message<see cref="string"/></param>
        /// <param name="Subject">The Subject<see cref="string"/></param>
        /// <param name="IsBodyHtml">The IsBodyHtml<see cref="bool"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> SendEmailAsync(string Mail, string FileNameAttachment, string FileNameEmbedded, string Message, string Subject, bool IsBodyHtml) {
            return base.Channel.SendEmailAsync(Mail, FileNameAttachment, FileNameEmbedded, Message, Subject, IsBodyHtml);
        }
        
        /// <summary>
        /// The Compress
        /// </summary>
        /// <param name="DirectoryPath">The DirectoryPath<see cref="string"/></param>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus Compress(string DirectoryPath, string FileName) {
            return base.Channel.Compress(DirectoryPath, FileName);
        }
        
        /// <summary>
        /// The CompressAsync
        /// </summary>
        /// <param name="DirectoryPath">The DirectoryPath<see cref="string"/></param>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> CompressAsync(string DirectoryPath, string FileName) {
            return base.Channel.CompressAsync(DirectoryPath, FileName);
        }
        
        /// <summary>
        /// The Decompress
        /// </summary>
        /// <param name="DirectoryPath">The DirectoryPath<see cref="string"/></param>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus Decompress(string DirectoryPath, string FileName) {
            return base.Channel.Decompress(DirectoryPath, FileName);
        }
        
        /// <summary>
        /// The DecompressAsync
        /// </summary>
        /// <param name="DirectoryPath">The DirectoryPath<see cref="string"/></param>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> DecompressAsync(string DirectoryPath, string FileName) {
            return base.Channel.DecompressAsync(DirectoryPath, FileName);
        }
        
        /// <summary>
        /// The Zip
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus Zip(string InputFile, string OutputFile) {
            return base.Channel.Zip(InputFile, OutputFile);
        }
        
        /// <summary>
        /// The ZipAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> ZipAsync(string InputFile, string OutputFile) {
            return base.Channel.ZipAsync(InputFile, OutputFile);
        }
        
        /// <summary>
        /// The UnZip
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="DestinationDirectoryName">The DestinationDirectoryName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus UnZip(string InputFile, string DestinationDirectoryName) {
            return base.Channel.UnZip(InputFile, DestinationDirectoryName);
        }
        
        /// <summary>
        /// The UnZipAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="DestinationDirectoryName">The DestinationDirectoryName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> UnZipAsync(string InputFile, string DestinationDirectoryName) {
            return base.Channel.UnZipAsync(InputFile, DestinationDirectoryName);
        }
        
        /// <summary>
        /// The UnRar
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <param name="Password">The Password<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus UnRar(string InputFile, string OutputFile, string Password) {
            return base.Channel.UnRar(InputFile, OutputFile, Password);
        }
        
        /// <summary>
        /// The UnRarAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <param name="Password">The Password<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> UnRarAsync(string InputFile, string OutputFile, string Password) {
            return base.Channel.UnRarAsync(InputFile, OutputFile, Password);
        }
        
        /// <summary>
        /// The PGPKeyGeneration
        /// </summary>
        /// <param name="Username">The Username<see cref="string"/></param>
        /// <param name="Password">The Password<see cref="string"/></param>
        /// <param name="KeyStoreUrl">The KeyStoreUrl<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus PGPKeyGeneration(string Username, string Password, string KeyStoreUrl) {
            return base.Channel.PGPKeyGeneration(Username, Password, KeyStoreUrl);
        }
        
        /// <summary>
        /// The PGPKeyGenerationAsync
        /// </summary>
        /// <param name="Username">The Username<see cref="string"/></param>
        /// <param name="Password">The Password<see cref="string"/></param>
        /// <param name="KeyStoreUrl">The KeyStoreUrl<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> PGPKeyGenerationAsync(string Username, string Password, string KeyStoreUrl) {
            return base.Channel.PGPKeyGenerationAsync(Username, Password, KeyStoreUrl);
        }
        
        /// <summary>
        /// The PGPDecryption
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PrivateKeyFile">The PrivateKeyFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus PGPDecryption(string InputFile, string PrivateKeyFile, string PassPhrase, string OutputFile) {
            return base.Channel.PGPDecryption(InputFile, PrivateKeyFile, PassPhrase, OutputFile);
        }
        
        /// <summary>
        /// The PGPDecryptionAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PrivateKeyFile">The PrivateKeyFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> PGPDecryptionAsync(string InputFile, string PrivateKeyFile, string PassPhrase, string OutputFile) {
            return base.Channel.PGPDecryptionAsync(InputFile, PrivateKeyFile, PassPhrase, OutputFile);
        }
        
        /// <summary>
        /// The PGPEncryption
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PublicKeyPath">The PublicKeyPath<see cref="string"/></param>
        /// <param name="PrivateKeyPath">The PrivateKeyPath<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus PGPEncryption(string InputFile, string PublicKeyPath, string PrivateKeyPath, string PassPhrase, string OutputFile) {
            return base.Channel.PGPEncryption(InputFile, PublicKeyPath, PrivateKeyPath, PassPhrase, OutputFile);
        }
        
        /// <summary>
        /// The PGPEncryptionAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PublicKeyPath">The PublicKeyPath<see cref="string"/></param>
        /// <param name="PrivateKeyPath">The PrivateKeyPath<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> PGPEncryptionAsync(string InputFile, string PublicKeyPath, string PrivateKeyPath, string PassPhrase, string OutputFile) {
            return base.Channel.PGPEncryptionAsync(InputFile, PublicKeyPath, PrivateKeyPath, PassPhrase, OutputFile);
        }
        
        /// <summary>
        /// The PGPEncryptFilePBE
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputPath">The OutputPath<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus PGPEncryptFilePBE(string InputFile, string PassPhrase, string OutputPath) {
            return base.Channel.PGPEncryptFilePBE(InputFile, PassPhrase, OutputPath);
        }
        
        /// <summary>
        /// The PGPEncryptFilePBEAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputPath">The OutputPath<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> PGPEncryptFilePBEAsync(string InputFile, string PassPhrase, string OutputPath) {
            return base.Channel.PGPEncryptFilePBEAsync(InputFile, PassPhrase, OutputPath);
        }
        
        /// <summary>
        /// The PGPDecryptionFilePBE
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputPath">The OutputPath<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus PGPDecryptionFilePBE(string InputFile, string PassPhrase, string OutputPath) {
            return base.Channel.PGPDecryptionFilePBE(InputFile, PassPhrase, OutputPath);
        }
        
        /// <summary>
        /// The PGPDecryptionFilePBEAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputPath">The OutputPath<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> PGPDecryptionFilePBEAsync(string InputFile, string PassPhrase, string OutputPath) {
            return base.Channel.PGPDecryptionFilePBEAsync(InputFile, PassPhrase, OutputPath);
        }
        
        /// <summary>
        /// The IncomeCostM
        /// </summary>
        /// <param name="Date">The Date<see cref="string"/></param>
        /// <param name="Type">The Type<see cref="string"/></param>
        /// <param name="ClientType">The ClientType<see cref="string"/></param>
        /// <param name="ID_CFT">The ID_CFT<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus IncomeCostM(string Date, string Type, string ClientType, string ID_CFT) {
            return base.Channel.IncomeCostM(Date, Type, ClientType, ID_CFT);
        }
        
        /// <summary>
        /// The IncomeCostMAsync
        /// </summary>
        /// <param name="Date">The Date<see cref="string"/></param>
        /// <param name="Type">The Type<see cref="string"/></param>
        /// <param name="ClientType">The ClientType<see cref="string"/></param>
        /// <param name="ID_CFT">The ID_CFT<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> IncomeCostMAsync(string Date, string Type, string ClientType, string ID_CFT) {
            return base.Channel.IncomeCostMAsync(Date, Type, ClientType, ID_CFT);
        }
        
        /// <summary>
        /// The ReportG
        /// </summary>
        /// <param name="ClientId">The ClientId<see cref="string"/></param>
        /// <param name="Quarter">The Quarter<see cref="int"/></param>
        /// <param name="Year">The Year<see cref="int"/></param>
        /// <param name="ClientType">The ClientType<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus ReportG(string ClientId, int Quarter, int Year, string ClientType) {
            return base.Channel.ReportG(ClientId, Quarter, Year, ClientType);
        }
        
        /// <summary>
        /// The ReportGAsync
        /// </summary>
        /// <param name="ClientId">The ClientId<see cref="string"/></param>
        /// <param name="Quarter">The Quarter<see cref="int"/></param>
        /// <param name="Year">The Year<see cref="int"/></param>
        /// <param name="ClientType">The ClientType<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> ReportGAsync(string ClientId, int Quarter, int Year, string ClientType) {
            return base.Channel.ReportGAsync(ClientId, Quarter, Year, ClientType);
        }
        
        /// <summary>
        /// The IsRiskClient
        /// </summary>
        /// <param name="Type">The Type<see cref="int"/></param>
        /// <param name="MaritalStatus">The MaritalStatus<see cref="string"/></param>
        /// <param name="BirthDate">The BirthDate<see cref="string"/></param>
        /// <param name="HasChildren">The HasChildren<see cref="bool"/></param>
        /// <param name="HasImobil">The HasImobil<see cref="bool"/></param>
        /// <param name="HasHousehold">The HasHousehold<see cref="bool"/></param>
        /// <param name="CompanyEmploymentHistory">The CompanyEmploymentHistory<see cref="string"/></param>
        /// <param name="NrFil">The NrFil<see cref="int"/></param>
        /// <param name="NrAg">The NrAg<see cref="int"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus IsRiskClient(int Type, string MaritalStatus, string BirthDate, bool HasChildren, bool HasImobil, bool HasHousehold, string CompanyEmploymentHistory, int NrFil, int NrAg) {
            return base.Channel.IsRiskClient(Type, MaritalStatus, BirthDate, HasChildren, HasImobil, HasHousehold, CompanyEmploymentHistory, NrFil, NrAg);
        }
        
        /// <summary>
        /// The IsRiskClientAsync
        /// </summary>
        /// <param name="Type">The Type<see cref="int"/></param>
        /// <param name="MaritalStatus">The MaritalStatus<see cref="string"/></param>
        /// <param name="BirthDate">The BirthDate<see cref="string"/></param>
        /// <param name="HasChildren">The HasChildren<see cref="bool"/></param>
        /// <param name="HasImobil">The HasImobil<see cref="bool"/></param>
        /// <param name="HasHousehold">The HasHousehold<see cref="bool"/></param>
        /// <param name="CompanyEmploymentHistory">The CompanyEmploymentHistory<see cref="string"/></param>
        /// <param name="NrFil">The NrFil<see cref="int"/></param>
        /// <param name="NrAg">The NrAg<see cref="int"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> IsRiskClientAsync(int Type, string MaritalStatus, string BirthDate, bool HasChildren, bool HasImobil, bool HasHousehold, string CompanyEmploymentHistory, int NrFil, int NrAg) {
            return base.Channel.IsRiskClientAsync(Type, MaritalStatus, BirthDate, HasChildren, HasImobil, HasHousehold, CompanyEmploymentHistory, NrFil, NrAg);
        }
        
        /// <summary>
        /// The SalePlan
        /// </summary>
        /// <param name="ClientId">The ClientId<see cref="string"/></param>
        /// <param name="DateBegin">The DateBegin<see cref="string"/></param>
        /// <param name="DateEnd">The DateEnd<see cref="string"/></param>
        /// <param name="Type">The Type<see cref="int"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus SalePlan(string ClientId, string DateBegin, string DateEnd, int Type) {
            return base.Channel.SalePlan(ClientId, DateBegin, DateEnd, Type);
        }
        
        /// <summary>
        /// The SalePlanAsync
        /// </summary>
        /// <param name="ClientId">The ClientId<see cref="string"/></param>
        /// <param name="DateBegin">The DateBegin<see cref="string"/></param>
        /// <param name="DateEnd">The DateEnd<see cref="string"/></param>
        /// <param name="Type">The Type<see cref="int"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> SalePlanAsync(string ClientId, string DateBegin, string DateEnd, int Type) {
            return base.Channel.SalePlanAsync(ClientId, DateBegin, DateEnd, Type);
        }
        
        /// <summary>
        /// The ClientDate
        /// </summary>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus ClientDate() {
            return base.Channel.ClientDate();
        }
        
        /// <summary>
        /// The ClientDateAsync
        /// </summary>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> ClientDateAsync() {
            return base.Channel.ClientDateAsync();
        }
        
        /// <summary>
        /// The NotifyOperatorCRM
        /// </summary>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus NotifyOperatorCRM() {
            return base.Channel.NotifyOperatorCRM();
        }
        
        /// <summary>
        /// The NotifyOperatorCRMAsync
        /// </summary>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> NotifyOperatorCRMAsync() {
            return base.Channel.NotifyOperatorCRMAsync();
        }
        
        /// <summary>
        /// The OCM_Input
        /// </summary>
        /// <param name="Json">The Json<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus OCM_Input(string Json) {
            return base.Channel.OCM_Input(Json);
        }
        
        /// <summary>
        /// The OCM_InputAsync
        /// </summary>
        /// <param name="Json">The Json<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> OCM_InputAsync(string Json) {
            return base.Channel.OCM_InputAsync(Json);
        }
        
        /// <summary>
        /// The OCM_Report
        /// </summary>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus OCM_Report() {
            return base.Channel.OCM_Report();
        }
        
        /// <summary>
        /// The OCM_ReportAsync
        /// </summary>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> OCM_ReportAsync() {
            return base.Channel.OCM_ReportAsync();
        }
        
        /// <summary>
        /// The OCM_ClientInfo
        /// </summary>
        /// <param name="PhoneNumber">The PhoneNumber<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus OCM_ClientInfo(string PhoneNumber) {
            return base.Channel.OCM_ClientInfo(PhoneNumber);
        }
        
        /// <summary>
        /// The OCM_ClientInfoAsync
        /// </summary>
        /// <param name="PhoneNumber">The PhoneNumber<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> OCM_ClientInfoAsync(string PhoneNumber) {
            return base.Channel.OCM_ClientInfoAsync(PhoneNumber);
        }
        
        /// <summary>
        /// The ComplianceLinkSubmitRequest
        /// </summary>
        /// <param name="MessageId">The MessageId<see cref="long"/></param>
        /// <param name="Profile">The Profile<see cref="int"/></param>
        /// <param name="Json">The Json<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus ComplianceLinkSubmitRequest(long MessageId, int Profile, string Json) {
            return base.Channel.ComplianceLinkSubmitRequest(MessageId, Profile, Json);
        }
        
        /// <summary>
        /// The ComplianceLinkSubmitRequestAsync
        /// </summary>
        /// <param name="MessageId">The MessageId<see cref="long"/></param>
        /// <param name="Profile">The Profile<see cref="int"/></param>
        /// <param name="Json">The Json<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> ComplianceLinkSubmitRequestAsync(long MessageId, int Profile, string Json) {
            return base.Channel.ComplianceLinkSubmitRequestAsync(MessageId, Profile, Json);
        }
        
        /// <summary>
        /// The CreateFileFromTable
        /// </summary>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <param name="FileId">The FileId<see cref="long"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus CreateFileFromTable(string FileName, long FileId) {
            return base.Channel.CreateFileFromTable(FileName, FileId);
        }
        
        /// <summary>
        /// The CreateFileFromTableAsync
        /// </summary>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <param name="FileId">The FileId<see cref="long"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> CreateFileFromTableAsync(string FileName, long FileId) {
            return base.Channel.CreateFileFromTableAsync(FileName, FileId);
        }
        
        /// <summary>
        /// The CreateFileFromTableAndSign
        /// </summary>
        /// <param name="FileId">The FileId<see cref="long"/></param>
        /// <param name="Sign">The Sign<see cref="bool"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus CreateFileFromTableAndSign(long FileId, bool Sign) {
            return base.Channel.CreateFileFromTableAndSign(FileId, Sign);
        }
        
        /// <summary>
        /// The CreateFileFromTableAndSignAsync
        /// </summary>
        /// <param name="FileId">The FileId<see cref="long"/></param>
        /// <param name="Sign">The Sign<see cref="bool"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> CreateFileFromTableAndSignAsync(long FileId, bool Sign) {
            return base.Channel.CreateFileFromTableAndSignAsync(FileId, Sign);
        }
        
        /// <summary>
        /// The ListDirectory
        /// </summary>
        /// <param name="RemoteDirectory">The RemoteDirectory<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus ListDirectory(string RemoteDirectory) {
            return base.Channel.ListDirectory(RemoteDirectory);
        }
        
        /// <summary>
        /// The ListDirectoryAsync
        /// </summary>
        /// <param name="RemoteDirectory">The RemoteDirectory<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> ListDirectoryAsync(string RemoteDirectory) {
            return base.Channel.ListDirectoryAsync(RemoteDirectory);
        }
        
        /// <summary>
        /// The MoveFile
        /// </summary>
        /// <param name="SourceFileName">The SourceFileName<see cref="string"/></param>
        /// <param name="DestFileName">The DestFileName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus MoveFile(string SourceFileName, string DestFileName) {
            return base.Channel.MoveFile(SourceFileName, DestFileName);
        }
        
        /// <summary>
        /// The MoveFileAsync
        /// </summary>
        /// <param name="SourceFileName">The SourceFileName<see cref="string"/></param>
        /// <param name="DestFileName">The DestFileName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> MoveFileAsync(string SourceFileName, string DestFileName) {
            return base.Channel.MoveFileAsync(SourceFileName, DestFileName);
        }
        
        /// <summary>
        /// The GetFileFromCft
        /// </summary>
        /// <param name="LocalFilePath">The LocalFilePath<see cref="string"/></param>
        /// <param name="RemoteFileName">The RemoteFileName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        public ResultStatus GetFileFromCft(string LocalFilePath, string RemoteFileName) {
            return base.Channel.GetFileFromCft(LocalFilePath, RemoteFileName);
        }
        
        /// <summary>
        /// The GetFileFromCftAsync
        /// </summary>
        /// <param name="LocalFilePath">The LocalFilePath<see cref="string"/></param>
        /// <param name="RemoteFileName">The RemoteFileName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        public System.Threading.Tasks.Task<ResultStatus> GetFileFromCftAsync(string LocalFilePath, string RemoteFileName) {
            return base.Channel.GetFileFromCftAsync(LocalFilePath, RemoteFileName);
        }
    }
    
    /// <summary>
    /// Defines the <see cref="IToolsService" />
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CallCenterService.IToolsService")]
    public interface IToolsService {
        
        /// <summary>
        /// The MergePDF
        /// </summary>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <param name="InputFiles">The InputFiles<see cref="string[]"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/MergePDF", ReplyAction="http://tempuri.org/IToolsService/MergePDFResponse")]
        ResultStatus MergePDF(string OutputFile, string[] InputFiles);
        
        /// <summary>
        /// The MergePDFAsync
        /// </summary>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <param name="InputFiles">The InputFiles<see cref="string[]"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/MergePDF", ReplyAction="http://tempuri.org/IToolsService/MergePDFResponse")]
        System.Threading.Tasks.Task<ResultStatus> MergePDFAsync(string OutputFile, string[] InputFiles);
        
        /// <summary>
        /// The SendEmail
        /// </summary>
        /// <param name="Mail">The Mail<see cref="string"/></param>
        /// <param name="FileNameAttachment">The FileNameAttachment<see cref="string"/></param>
        /// <param name="FileNameEmbedded">The FileNameEmbedded<see cref="string"/></param>
        /// <param name="Message">The Message<see cref="string"/></param>
        /// <param name="Subject">The Subject<see cref="string"/></param>
        /// <param name="IsBodyHtml">The IsBodyHtml<see cref="bool"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/SendEmail", ReplyAction="http://tempuri.org/IToolsService/SendEmailResponse")]
        ResultStatus SendEmail(string Mail, string FileNameAttachment, string FileNameEmbedded, string Message, string Subject, bool IsBodyHtml);
        
        /// <summary>
        /// The SendEmailAsync
        /// </summary>
        /// <param name="Mail">The Mail<see cref="string"/></param>
        /// <param name="FileNameAttachment">The FileNameAttachment<see cref="string"/></param>
        /// <param name="FileNameEmbedded">The FileNameEmbedded<see cref="string"/></param>
        /// <param name="Message">The Message<see cref="string"/></param>
        /// <param name="Subject">The Subject<see cref="string"/></param>
        /// <param name="IsBodyHtml">The IsBodyHtml<see cref="bool"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/SendEmail", ReplyAction="http://tempuri.org/IToolsService/SendEmailResponse")]
        System.Threading.Tasks.Task<ResultStatus> SendEmailAsync(string Mail, string FileNameAttachment, string FileNameEmbedded, string Message, string Subject, bool IsBodyHtml);
        
        /// <summary>
        /// The Compress
        /// </summary>
        /// <param name="DirectoryPath">The DirectoryPath<see cref="string"/></param>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/Compress", ReplyAction="http://tempuri.org/IToolsService/CompressResponse")]
        ResultStatus Compress(string DirectoryPath, string FileName);
        
        /// <summary>
        /// The CompressAsync
        /// </summary>
        /// <param name="DirectoryPath">The DirectoryPath<see cref="string"/></param>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/Compress", ReplyAction="http://tempuri.org/IToolsService/CompressResponse")]
        System.Threading.Tasks.Task<ResultStatus> CompressAsync(string DirectoryPath, string FileName);
        
        /// <summary>
        /// The Decompress
        /// </summary>
        /// <param name="DirectoryPath">The DirectoryPath<see cref="string"/></param>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/Decompress", ReplyAction="http://tempuri.org/IToolsService/DecompressResponse")]
        ResultStatus Decompress(string DirectoryPath, string FileName);
        
        /// <summary>
        /// The DecompressAsync
        /// </summary>
        /// <param name="DirectoryPath">The DirectoryPath<see cref="string"/></param>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/Decompress", ReplyAction="http://tempuri.org/IToolsService/DecompressResponse")]
        System.Threading.Tasks.Task<ResultStatus> DecompressAsync(string DirectoryPath, string FileName);
        
        /// <summary>
        /// The Zip
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/Zip", ReplyAction="http://tempuri.org/IToolsService/ZipResponse")]
        ResultStatus Zip(string InputFile, string OutputFile);
        
        /// <summary>
        /// The ZipAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/Zip", ReplyAction="http://tempuri.org/IToolsService/ZipResponse")]
        System.Threading.Tasks.Task<ResultStatus> ZipAsync(string InputFile, string OutputFile);
        
        /// <summary>
        /// The UnZip
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="DestinationDirectoryName">The DestinationDirectoryName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/UnZip", ReplyAction="http://tempuri.org/IToolsService/UnZipResponse")]
        ResultStatus UnZip(string InputFile, string DestinationDirectoryName);
        
        /// <summary>
        /// The UnZipAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="DestinationDirectoryName">The DestinationDirectoryName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/UnZip", ReplyAction="http://tempuri.org/IToolsService/UnZipResponse")]
        System.Threading.Tasks.Task<ResultStatus> UnZipAsync(string InputFile, string DestinationDirectoryName);
        
        /// <summary>
        /// The UnRar
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <param name="Password">The Password<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/UnRar", ReplyAction="http://tempuri.org/IToolsService/UnRarResponse")]
        ResultStatus UnRar(string InputFile, string OutputFile, string Password);
        
        /// <summary>
        /// The UnRarAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <param name="Password">The Password<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/UnRar", ReplyAction="http://tempuri.org/IToolsService/UnRarResponse")]
        System.Threading.Tasks.Task<ResultStatus> UnRarAsync(string InputFile, string OutputFile, string Password);
        
        /// <summary>
        /// The PGPKeyGeneration
        /// </summary>
        /// <param name="Username">The Username<see cref="string"/></param>
        /// <param name="Password">The Password<see cref="string"/></param>
        /// <param name="KeyStoreUrl">The KeyStoreUrl<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPKeyGeneration", ReplyAction="http://tempuri.org/IToolsService/PGPKeyGenerationResponse")]
        ResultStatus PGPKeyGeneration(string Username, string Password, string KeyStoreUrl);
        
        /// <summary>
        /// The PGPKeyGenerationAsync
        /// </summary>
        /// <param name="Username">The Username<see cref="string"/></param>
        /// <param name="Password">The Password<see cref="string"/></param>
        /// <param name="KeyStoreUrl">The KeyStoreUrl<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPKeyGeneration", ReplyAction="http://tempuri.org/IToolsService/PGPKeyGenerationResponse")]
        System.Threading.Tasks.Task<ResultStatus> PGPKeyGenerationAsync(string Username, string Password, string KeyStoreUrl);
        
        /// <summary>
        /// The PGPDecryption
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PrivateKeyFile">The PrivateKeyFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPDecryption", ReplyAction="http://tempuri.org/IToolsService/PGPDecryptionResponse")]
        ResultStatus PGPDecryption(string InputFile, string PrivateKeyFile, string PassPhrase, string OutputFile);
        
        /// <summary>
        /// The PGPDecryptionAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PrivateKeyFile">The PrivateKeyFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPDecryption", ReplyAction="http://tempuri.org/IToolsService/PGPDecryptionResponse")]
        System.Threading.Tasks.Task<ResultStatus> PGPDecryptionAsync(string InputFile, string PrivateKeyFile, string PassPhrase, string OutputFile);
        
        /// <summary>
        /// The PGPEncryption
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PublicKeyPath">The PublicKeyPath<see cref="string"/></param>
        /// <param name="PrivateKeyPath">The PrivateKeyPath<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPEncryption", ReplyAction="http://tempuri.org/IToolsService/PGPEncryptionResponse")]
        ResultStatus PGPEncryption(string InputFile, string PublicKeyPath, string PrivateKeyPath, string PassPhrase, string OutputFile);
        
        /// <summary>
        /// The PGPEncryptionAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PublicKeyPath">The PublicKeyPath<see cref="string"/></param>
        /// <param name="PrivateKeyPath">The PrivateKeyPath<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputFile">The OutputFile<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPEncryption", ReplyAction="http://tempuri.org/IToolsService/PGPEncryptionResponse")]
        System.Threading.Tasks.Task<ResultStatus> PGPEncryptionAsync(string InputFile, string PublicKeyPath, string PrivateKeyPath, string PassPhrase, string OutputFile);
        
        /// <summary>
        /// The PGPEncryptFilePBE
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputPath">The OutputPath<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPEncryptFilePBE", ReplyAction="http://tempuri.org/IToolsService/PGPEncryptFilePBEResponse")]
        ResultStatus PGPEncryptFilePBE(string InputFile, string PassPhrase, string OutputPath);
        
        /// <summary>
        /// The PGPEncryptFilePBEAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputPath">The OutputPath<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPEncryptFilePBE", ReplyAction="http://tempuri.org/IToolsService/PGPEncryptFilePBEResponse")]
        System.Threading.Tasks.Task<ResultStatus> PGPEncryptFilePBEAsync(string InputFile, string PassPhrase, string OutputPath);
        
        /// <summary>
        /// The PGPDecryptionFilePBE
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputPath">The OutputPath<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPDecryptionFilePBE", ReplyAction="http://tempuri.org/IToolsService/PGPDecryptionFilePBEResponse")]
        ResultStatus PGPDecryptionFilePBE(string InputFile, string PassPhrase, string OutputPath);
        
        /// <summary>
        /// The PGPDecryptionFilePBEAsync
        /// </summary>
        /// <param name="InputFile">The InputFile<see cref="string"/></param>
        /// <param name="PassPhrase">The PassPhrase<see cref="string"/></param>
        /// <param name="OutputPath">The OutputPath<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/PGPDecryptionFilePBE", ReplyAction="http://tempuri.org/IToolsService/PGPDecryptionFilePBEResponse")]
        System.Threading.Tasks.Task<ResultStatus> PGPDecryptionFilePBEAsync(string InputFile, string PassPhrase, string OutputPath);
        
        /// <summary>
        /// The IncomeCostM
        /// </summary>
        /// <param name="Date">The Date<see cref="string"/></param>
        /// <param name="Type">The Type<see cref="string"/></param>
        /// <param name="ClientType">The ClientType<see cref="string"/></param>
        /// <param name="ID_CFT">The ID_CFT<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/IncomeCostM", ReplyAction="http://tempuri.org/IToolsService/IncomeCostMResponse")]
        ResultStatus IncomeCostM(string Date, string Type, string ClientType, string ID_CFT);
        
        /// <summary>
        /// The IncomeCostMAsync
        /// </summary>
        /// <param name="Date">The Date<see cref="string"/></param>
        /// <param name="Type">The Type<see cref="string"/></param>
        /// <param name="ClientType">The ClientType<see cref="string"/></param>
        /// <param name="ID_CFT">The ID_CFT<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/IncomeCostM", ReplyAction="http://tempuri.org/IToolsService/IncomeCostMResponse")]
        System.Threading.Tasks.Task<ResultStatus> IncomeCostMAsync(string Date, string Type, string ClientType, string ID_CFT);
        
        /// <summary>
        /// The ReportG
        /// </summary>
        /// <param name="ClientId">The ClientId<see cref="string"/></param>
        /// <param name="Quarter">The Quarter<see cref="int"/></param>
        /// <param name="Year">The Year<see cref="int"/></param>
        /// <param name="ClientType">The ClientType<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/ReportG", ReplyAction="http://tempuri.org/IToolsService/ReportGResponse")]
        ResultStatus ReportG(string ClientId, int Quarter, int Year, string ClientType);
        
        /// <summary>
        /// The ReportGAsync
        /// </summary>
        /// <param name="ClientId">The ClientId<see cref="string"/></param>
        /// <param name="Quarter">The Quarter<see cref="int"/></param>
        /// <param name="Year">The Year<see cref="int"/></param>
        /// <param name="ClientType">The ClientType<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/ReportG", ReplyAction="http://tempuri.org/IToolsService/ReportGResponse")]
        System.Threading.Tasks.Task<ResultStatus> ReportGAsync(string ClientId, int Quarter, int Year, string ClientType);
        
        /// <summary>
        /// The IsRiskClient
        /// </summary>
        /// <param name="Type">The Type<see cref="int"/></param>
        /// <param name="MaritalStatus">The MaritalStatus<see cref="string"/></param>
        /// <param name="BirthDate">The BirthDate<see cref="string"/></param>
        /// <param name="HasChildren">The HasChildren<see cref="bool"/></param>
        /// <param name="HasImobil">The HasImobil<see cref="bool"/></param>
        /// <param name="HasHousehold">The HasHousehold<see cref="bool"/></param>
        /// <param name="CompanyEmploymentHistory">The CompanyEmploymentHistory<see cref="string"/></param>
        /// <param name="NrFil">The NrFil<see cref="int"/></param>
        /// <param name="NrAg">The NrAg<see cref="int"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/IsRiskClient", ReplyAction="http://tempuri.org/IToolsService/IsRiskClientResponse")]
        ResultStatus IsRiskClient(int Type, string MaritalStatus, string BirthDate, bool HasChildren, bool HasImobil, bool HasHousehold, string CompanyEmploymentHistory, int NrFil, int NrAg);
        
        /// <summary>
        /// The IsRiskClientAsync
        /// </summary>
        /// <param name="Type">The Type<see cref="int"/></param>
        /// <param name="MaritalStatus">The MaritalStatus<see cref="string"/></param>
        /// <param name="BirthDate">The BirthDate<see cref="string"/></param>
        /// <param name="HasChildren">The HasChildren<see cref="bool"/></param>
        /// <param name="HasImobil">The HasImobil<see cref="bool"/></param>
        /// <param name="HasHousehold">The HasHousehold<see cref="bool"/></param>
        /// <param name="CompanyEmploymentHistory">The CompanyEmploymentHistory<see cref="string"/></param>
        /// <param name="NrFil">The NrFil<see cref="int"/></param>
        /// <param name="NrAg">The NrAg<see cref="int"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/IsRiskClient", ReplyAction="http://tempuri.org/IToolsService/IsRiskClientResponse")]
        System.Threading.Tasks.Task<ResultStatus> IsRiskClientAsync(int Type, string MaritalStatus, string BirthDate, bool HasChildren, bool HasImobil, bool HasHousehold, string CompanyEmploymentHistory, int NrFil, int NrAg);
        
        /// <summary>
        /// The SalePlan
        /// </summary>
        /// <param name="ClientId">The ClientId<see cref="string"/></param>
        /// <param name="DateBegin">The DateBegin<see cref="string"/></param>
        /// <param name="DateEnd">The DateEnd<see cref="string"/></param>
        /// <param name="Type">The Type<see cref="int"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/SalePlan", ReplyAction="http://tempuri.org/IToolsService/SalePlanResponse")]
        ResultStatus SalePlan(string ClientId, string DateBegin, string DateEnd, int Type);
        
        /// <summary>
        /// The SalePlanAsync
        /// </summary>
        /// <param name="ClientId">The ClientId<see cref="string"/></param>
        /// <param name="DateBegin">The DateBegin<see cref="string"/></param>
        /// <param name="DateEnd">The DateEnd<see cref="string"/></param>
        /// <param name="Type">The Type<see cref="int"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/SalePlan", ReplyAction="http://tempuri.org/IToolsService/SalePlanResponse")]
        System.Threading.Tasks.Task<ResultStatus> SalePlanAsync(string ClientId, string DateBegin, string DateEnd, int Type);
        
        /// <summary>
        /// The ClientDate
        /// </summary>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/ClientDate", ReplyAction="http://tempuri.org/IToolsService/ClientDateResponse")]
        ResultStatus ClientDate();
        
        /// <summary>
        /// The ClientDateAsync
        /// </summary>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/ClientDate", ReplyAction="http://tempuri.org/IToolsService/ClientDateResponse")]
        System.Threading.Tasks.Task<ResultStatus> ClientDateAsync();
        
        /// <summary>
        /// The NotifyOperatorCRM
        /// </summary>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/NotifyOperatorCRM", ReplyAction="http://tempuri.org/IToolsService/NotifyOperatorCRMResponse")]
        ResultStatus NotifyOperatorCRM();
        
        /// <summary>
        /// The NotifyOperatorCRMAsync
        /// </summary>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/NotifyOperatorCRM", ReplyAction="http://tempuri.org/IToolsService/NotifyOperatorCRMResponse")]
        System.Threading.Tasks.Task<ResultStatus> NotifyOperatorCRMAsync();
        
        /// <summary>
        /// The OCM_Input
        /// </summary>
        /// <param name="Json">The Json<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/OCM_Input", ReplyAction="http://tempuri.org/IToolsService/OCM_InputResponse")]
        ResultStatus OCM_Input(string Json);
        
        /// <summary>
        /// The OCM_InputAsync
        /// </summary>
        /// <param name="Json">The Json<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/OCM_Input", ReplyAction="http://tempuri.org/IToolsService/OCM_InputResponse")]
        System.Threading.Tasks.Task<ResultStatus> OCM_InputAsync(string Json);
        
        /// <summary>
        /// The OCM_Report
        /// </summary>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/OCM_Report", ReplyAction="http://tempuri.org/IToolsService/OCM_ReportResponse")]
        ResultStatus OCM_Report();
        
        /// <summary>
        /// The OCM_ReportAsync
        /// </summary>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/OCM_Report", ReplyAction="http://tempuri.org/IToolsService/OCM_ReportResponse")]
        System.Threading.Tasks.Task<ResultStatus> OCM_ReportAsync();
        
        /// <summary>
        /// The OCM_ClientInfo
        /// </summary>
        /// <param name="PhoneNumber">The PhoneNumber<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/OCM_ClientInfo", ReplyAction="http://tempuri.org/IToolsService/OCM_ClientInfoResponse")]
        ResultStatus OCM_ClientInfo(string PhoneNumber);
        
        /// <summary>
        /// The OCM_ClientInfoAsync
        /// </summary>
        /// <param name="PhoneNumber">The PhoneNumber<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/OCM_ClientInfo", ReplyAction="http://tempuri.org/IToolsService/OCM_ClientInfoResponse")]
        System.Threading.Tasks.Task<ResultStatus> OCM_ClientInfoAsync(string PhoneNumber);
        
        /// <summary>
        /// The ComplianceLinkSubmitRequest
        /// </summary>
        /// <param name="MessageId">The MessageId<see cref="long"/></param>
        /// <param name="Profile">The Profile<see cref="int"/></param>
        /// <param name="Json">The Json<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/ComplianceLinkSubmitRequest", ReplyAction="http://tempuri.org/IToolsService/ComplianceLinkSubmitRequestResponse")]
        ResultStatus ComplianceLinkSubmitRequest(long MessageId, int Profile, string Json);
        
        /// <summary>
        /// The ComplianceLinkSubmitRequestAsync
        /// </summary>
        /// <param name="MessageId">The MessageId<see cref="long"/></param>
        /// <param name="Profile">The Profile<see cref="int"/></param>
        /// <param name="Json">The Json<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/ComplianceLinkSubmitRequest", ReplyAction="http://tempuri.org/IToolsService/ComplianceLinkSubmitRequestResponse")]
        System.Threading.Tasks.Task<ResultStatus> ComplianceLinkSubmitRequestAsync(long MessageId, int Profile, string Json);
        
        /// <summary>
        /// The CreateFileFromTable
        /// </summary>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <param name="FileId">The FileId<see cref="long"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/CreateFileFromTable", ReplyAction="http://tempuri.org/IToolsService/CreateFileFromTableResponse")]
        ResultStatus CreateFileFromTable(string FileName, long FileId);
        
        /// <summary>
        /// The CreateFileFromTableAsync
        /// </summary>
        /// <param name="FileName">The FileName<see cref="string"/></param>
        /// <param name="FileId">The FileId<see cref="long"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/CreateFileFromTable", ReplyAction="http://tempuri.org/IToolsService/CreateFileFromTableResponse")]
        System.Threading.Tasks.Task<ResultStatus> CreateFileFromTableAsync(string FileName, long FileId);
        
        /// <summary>
        /// The CreateFileFromTableAndSign
        /// </summary>
        /// <param name="FileId">The FileId<see cref="long"/></param>
        /// <param name="Sign">The Sign<see cref="bool"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/CreateFileFromTableAndSign", ReplyAction="http://tempuri.org/IToolsService/CreateFileFromTableAndSignResponse")]
        ResultStatus CreateFileFromTableAndSign(long FileId, bool Sign);
        
        /// <summary>
        /// The CreateFileFromTableAndSignAsync
        /// </summary>
        /// <param name="FileId">The FileId<see cref="long"/></param>
        /// <param name="Sign">The Sign<see cref="bool"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/CreateFileFromTableAndSign", ReplyAction="http://tempuri.org/IToolsService/CreateFileFromTableAndSignResponse")]
        System.Threading.Tasks.Task<ResultStatus> CreateFileFromTableAndSignAsync(long FileId, bool Sign);
        
        /// <summary>
        /// The ListDirectory
        /// </summary>
        /// <param name="RemoteDirectory">The RemoteDirectory<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/ListDirectory", ReplyAction="http://tempuri.org/IToolsService/ListDirectoryResponse")]
        ResultStatus ListDirectory(string RemoteDirectory);
        
        /// <summary>
        /// The ListDirectoryAsync
        /// </summary>
        /// <param name="RemoteDirectory">The RemoteDirectory<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/ListDirectory", ReplyAction="http://tempuri.org/IToolsService/ListDirectoryResponse")]
        System.Threading.Tasks.Task<ResultStatus> ListDirectoryAsync(string RemoteDirectory);
        
        /// <summary>
        /// The MoveFile
        /// </summary>
        /// <param name="SourceFileName">The SourceFileName<see cref="string"/></param>
        /// <param name="DestFileName">The DestFileName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/MoveFile", ReplyAction="http://tempuri.org/IToolsService/MoveFileResponse")]
        ResultStatus MoveFile(string SourceFileName, string DestFileName);
        
        /// <summary>
        /// The MoveFileAsync
        /// </summary>
        /// <param name="SourceFileName">The SourceFileName<see cref="string"/></param>
        /// <param name="DestFileName">The DestFileName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/MoveFile", ReplyAction="http://tempuri.org/IToolsService/MoveFileResponse")]
        System.Threading.Tasks.Task<ResultStatus> MoveFileAsync(string SourceFileName, string DestFileName);
        
        /// <summary>
        /// The GetFileFromCft
        /// </summary>
        /// <param name="LocalFilePath">The LocalFilePath<see cref="string"/></param>
        /// <param name="RemoteFileName">The RemoteFileName<see cref="string"/></param>
        /// <returns>The <see cref="ResultStatus"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/GetFileFromCft", ReplyAction="http://tempuri.org/IToolsService/GetFileFromCftResponse")]
        ResultStatus GetFileFromCft(string LocalFilePath, string RemoteFileName);
        
        /// <summary>
        /// The GetFileFromCftAsync
        /// </summary>
        /// <param name="LocalFilePath">The LocalFilePath<see cref="string"/></param>
        /// <param name="RemoteFileName">The RemoteFileName<see cref="string"/></param>
        /// <returns>The <see cref="System.Threading.Tasks.Task{ResultStatus}"/></returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IToolsService/GetFileFromCft", ReplyAction="http://tempuri.org/IToolsService/GetFileFromCftResponse")]
        System.Threading.Tasks.Task<ResultStatus> GetFileFromCftAsync(string LocalFilePath, string RemoteFileName);
    }
}
