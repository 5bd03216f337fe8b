/*
 * Describes one configuration task that GetTasksForId deserialises from the JSON list it gets for
 * a device.
 */
namespace Elsavan.Core.Services.Cloud
{
    public class ConfigTask
    {
        public int Priority { get; set; }
        public bool Required { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public bool Complete { get; set; }
    }
}
