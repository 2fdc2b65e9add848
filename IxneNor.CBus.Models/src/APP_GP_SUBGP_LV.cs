/*
 * Leaf of the hierarchy, stored in an APP_GP_SUBGP cache under its Address and carrying only a
 * name. Both setters raise ReactiveUI change notifications.
 */
using ReactiveUI;

namespace IxneNor.CBus.Models
{
    public class APP_GP_SUBGP_LV : BaseModel
    {
        private int address;
        private string name = string.Empty;

        public int Address
        {
            set => this.RaiseAndSetIfChanged(ref address, value);
            get => address;
        }

        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }
    }
}
