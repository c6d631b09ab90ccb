using System.Text.Json;

namespace NotificationService.Controllers
{
    public class ExploreRequestModel
    {
        /// <summary>
        /// Provider descriptor 
        /// </summary>
        public string Descriptor { get; set; }

        /// <summary>
        /// Query
        /// </summary>
        public JsonElement Query { get; set; }
    }
}
