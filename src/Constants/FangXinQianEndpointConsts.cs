/*
 * Holds the 方信签 API request paths as compile-time string constants, each a relative path that
 * starts with a slash and has no host. Auth covers the token call, the identity, bank card,
 * passport and company checks, and the SMS and face willingness steps; Contract covers seals,
 * templates, file conversion, signing, evidence, bank card info and OCR. Const values are copied
 * into the assemblies that use them, so changing a path means rebuilding those callers.
 */
namespace Garvedex.AiShop.EContract.FangXinQian.Constants;

/// <summary>方信签 API 端点常量集合</summary>
public static class FangXinQianEndpointConsts
{
    public static class Auth
    {
        public const string GetToken = "/auth/v1/token";
        public const string Identity2 = "/identity/v1/2";
        public const string Identity3 = "/identity/v1/3";
        public const string BankCard3 = "/bank_card/v1/3";
        public const string BankCard4 = "/bank_card/v1/4";
        public const string Passport2 = "/passport/v1/2";
        public const string Company3 = "/company/v1/3";
        public const string Company4 = "/company/v1/4";
        public const string CompanyGovernmentCheck = "/company/v1/government/check";
        public const string CompanyPubBankPayment = "/pub_bank/v1/payment";
        public const string WillingSmsSend = "/sms/v1/send";
        public const string WillingFaceH5 = "/face/v1/h5";
        /// <summary>
        /// The result path is the H5 face path with a trailing /result segment.
        /// </summary>
        public const string WillingFaceH5Result = "/face/v1/h5/result";
    }

    public static class Contract
    {
        public const string SealPersonal = "/seal/v1/personal";
        public const string SealCompany = "/seal/v1/company";
        /// <summary>
        /// Unlike most paths here, this one has no resource name and no v1 version segment.
        /// </summary>
        public const string WordToPdf = "/api/base64";
        public const string TemplateDocx = "/template/v1/docx";
        public const string TemplatePdf = "/template/v1/pdf";
        public const string TemplateTable = "/template/v1/table";
        public const string TemplateImg2Pdf = "/template/v1/img2Pdf";
        public const string TemplatePdf2Img = "/template/v1/pdf2Img/asyn";
        public const string SignatureChkFile = "/signature/chk/file";
        public const string ContractFileRemove = "/contract/v1/file/remove";
        public const string ContractPortSign = "/contract/v1/port/sign";
        public const string ContractKeySign = "/contract/v1/key/sign";
        public const string ContractGapSign = "/contract/v1/gap/sign";
        public const string EvidenceFull = "/evidence/v1/full";
        public const string EvidenceLetter = "/evidence/v1/letter";
        /// <summary>
        /// Extends the EvidenceFull path with a /fetch segment, so both share one prefix.
        /// </summary>
        public const string EvidenceFullFetch = "/evidence/v1/full/fetch";

        //银行卡信息
        public const string BankCardInfo = "/bank_card/v1/info";
        //OCR识别
        public const string OrcIdCard = "/ocr/v1/id_card";
        public const string OrcBankCard = "/ocr/v1/bank_card";
    }
}
