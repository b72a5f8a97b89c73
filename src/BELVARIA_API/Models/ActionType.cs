/*
 * Plain data record pairing an ActionType_Id string with a Description string.
 */
namespace BELVARIA_API.Models
{
    public partial class ActionType
    {
        public string ActionType_Id { get; set; }
        public string Description { get; set; }
    }
}
