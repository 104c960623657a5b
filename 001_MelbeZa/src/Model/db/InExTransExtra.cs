using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// JSON kept in InExTrans.Extra: the franchise budgeting type and the attached files.
    /// </summary>
    public class InExTransExtra
    {
        [DataMember(Name = "franchisor_budgeting_type_id")]
        [JsonProperty("franchisor_budgeting_type_id")]
        public string FranchisorBudgetingTypeId { get; set; }

        [DataMember(Name = "attachment")]
        [JsonProperty("attachment")]
        public List<FileUploadDTO> Attachment { get; set; }
    }

    /// <summary>
    /// An uploaded attachment (pdf, png or jpg) of a cash in/out, by its url.
    /// </summary>
    public class FileUploadDTO
    {
        [DataMember(Name = "url")]
        [JsonProperty("url")]
        public string url { get; set; }
    }
}
