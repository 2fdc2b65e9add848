/*
 * Classifies a copied CBus data object by the deepest tree level it holds (project, network, unit,
 * application, group, device or level), then reads or prunes addresses at that level. The
 * constructor fixes the classification once, and GetCopyAddressList, GetSourceWithFormattedText
 * and RemoveAddress all switch on that stored value and rely on the tree shape it implies, such as
 * exactly one network above an application. RemoveAddress edits CBusCopyData in place without
 * reclassifying it. AlteredData holds remap results supplied from outside through SetAlteredData.
 */
namespace IxneNor.CBus.Services
{
    public record CommissionPaste
    {
        #region Constructors

        public CommissionPaste(CBusDataObject copysource)
        {
            CBusCopyData = copysource;
            // CBusCopyData must be assigned before this call because the classification reads it.
            PasteNodeType = GetElementNodeType();
            // Starts empty rather than null so callers can enumerate it before SetAlteredData is
            // called.
            AlteredData = new List<RemappedPasteData>();
        }

        #endregion Constructors

        #region Public Properties

        public CBusDataObject CBusCopyData { get; }

        public CommissionPasteNodeType PasteNodeType { get; }

        public IEnumerable<RemappedPasteData> AlteredData { get; private set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Replaces the whole collection; earlier entries are not merged.
        /// </summary>
        public void SetAlteredData(IEnumerable<RemappedPasteData> altereddata)
        {
            AlteredData = altereddata;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Any exception from the cascade becomes UnSpecified, for example Single finding more than
        /// one network, application or group, or Single receiving a null collection.
        /// </summary>
        private CommissionPasteNodeType GetElementNodeType()
        {
            try
            {
                CommissionPasteNodeType elementnodetype = CommissionPasteNodeType.UnSpecified;
                if (CBusCopyData != null)
                {
                    elementnodetype = GetCBusElementType();
                }
                return elementnodetype;
            }
            catch
            {
                return CommissionPasteNodeType.UnSpecified;
            }
        }

        /// <summary>
        /// Checks from the top of the tree downward and returns the first level that matches. A
        /// copy holding one network with one application, one group and some levels passes every
        /// step and ends as Level.
        /// </summary>
        private CommissionPasteNodeType GetCBusElementType()
        {
            CommissionPasteNodeType pastenodetype; ;

            // project
            if (CBusCopyData.Project == null) return CommissionPasteNodeType.UnSpecified;

            // network
            pastenodetype = CommissionPasteNodeType.UnSpecified;
            // A project with no Networks array counts as a copy of the whole project.
            pastenodetype = CBusCopyData.Project.Networks == null ? CommissionPasteNodeType.Project : CommissionPasteNodeType.UnSpecified;
            if (pastenodetype != CommissionPasteNodeType.UnSpecified) return pastenodetype;

            // unit and application
            pastenodetype = CommissionPasteNodeType.UnSpecified;
            // Each pass overwrites pastenodetype, so the last network in the array decides the
            // outcome. An empty array leaves UnSpecified, and the Single call below then throws.
            Array.ForEach(CBusCopyData.Project.Networks, x => pastenodetype = (x.Units == null && x.Applications == null) ? CommissionPasteNodeType.Network : CommissionPasteNodeType.UnSpecified);
            if (pastenodetype != CommissionPasteNodeType.UnSpecified) return pastenodetype;

            // From here the copy must hold exactly one network; otherwise Single throws and the
            // caller reports UnSpecified.
            var network = CBusCopyData.Project.Networks.Single();
            // Units win over applications when the network has both.
            pastenodetype = (network.Units != null && network.Units.Any()) ? CommissionPasteNodeType.Unit : CommissionPasteNodeType.UnSpecified;
            if (pastenodetype != CommissionPasteNodeType.UnSpecified) return pastenodetype;

            // Gives Application only when every application is bare, with both Groups and Devices
            // null.
            pastenodetype = (network.Applications == null || !network.Applications.Any() || !network.Applications.All(i => i.Groups == null && i.Devices == null)) ? CommissionPasteNodeType.UnSpecified : CommissionPasteNodeType.Application;
            if (pastenodetype != CommissionPasteNodeType.UnSpecified) return pastenodetype;

            // group and device
            pastenodetype = CommissionPasteNodeType.UnSpecified;
            var app = network.Applications.Single();
            // Gives Group when every group lacks Levels, for example one application with groups 1
            // and 2 whose Levels are both null.
            pastenodetype = (app.Groups == null || !app.Groups.Any() || !app.Groups.All(j => j.Levels == null)) ? CommissionPasteNodeType.UnSpecified : CommissionPasteNodeType.Group;
            if (pastenodetype != CommissionPasteNodeType.UnSpecified) return pastenodetype;

            // Gives Device only when every device carries a non-null Channels collection.
            pastenodetype = (app.Devices == null || !app.Devices.Any() || !app.Devices.All(j => j.Channels != null)) ? CommissionPasteNodeType.UnSpecified : CommissionPasteNodeType.Device;
            if (pastenodetype != CommissionPasteNodeType.UnSpecified) return pastenodetype;

            // level
            var group = app.Groups.Single();
            // Falls through to UnSpecified when the sole group has no levels.
            pastenodetype = (group.Levels == null || !group.Levels.Any()) ? CommissionPasteNodeType.UnSpecified : CommissionPasteNodeType.Level;

            return pastenodetype;
        }

        /// <summary>
        /// Device has no case and falls to the default, so Device, Project and UnSpecified all give
        /// an empty sequence. Select is deferred, so the addresses are read when the caller
        /// enumerates the result.
        /// </summary>
        public IEnumerable<int> GetCopyAddressList()
        {
            IEnumerable<int> addresslist = new List<int>();
            addresslist = PasteNodeType switch
            {
                CommissionPasteNodeType.UnSpecified => Enumerable.Empty<int>(),
                CommissionPasteNodeType.Project => Enumerable.Empty<int>(),
                CommissionPasteNodeType.Network => CBusCopyData.Project.Networks.Select(x => x.Address),
                CommissionPasteNodeType.Application => CBusCopyData.Project.Networks.SingleOrDefault().Applications.Select(x => x.Address),
                CommissionPasteNodeType.Unit => CBusCopyData.Project.Networks.SingleOrDefault().Units.Select(x => x.Address),
                CommissionPasteNodeType.Group => CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Groups.Select(x => x.Address),
                CommissionPasteNodeType.Level => CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Groups.SingleOrDefault().Levels.Select(x => x.Address),
                _ => Enumerable.Empty<int>()
            };
            return addresslist;
        }

        /// <summary>
        /// Keys are leaf addresses and values are slash paths headed by the project name. A group
        /// copy with project Home, network 254, application 56 and group 3 gives key 3 and
        /// "//Home/254/56/3". Unit paths put "p" between the network and the unit. ToDictionary
        /// throws if two leaves share an address.
        /// </summary>
        public IDictionary<int, string> GetSourceWithFormattedText()
        {
            IDictionary<int, string> sourcenodes = new Dictionary<int, string>();
            sourcenodes = PasteNodeType switch
            {
                CommissionPasteNodeType.UnSpecified => new Dictionary<int, string>(),
                CommissionPasteNodeType.Project => new Dictionary<int, string>(),
                CommissionPasteNodeType.Network => CBusCopyData.Project.Networks.ToDictionary(x => x.Address, x => $"//{CBusCopyData.Project.Name}/{x.Address}"),
                CommissionPasteNodeType.Application => CBusCopyData.Project.Networks.SelectMany(x => x.Applications.Select(y => (x.Address, y.Address))).ToDictionary(x => x.Item2, x => $"//{CBusCopyData.Project.Name}/{x.Item1}/{x.Item2}"),
                CommissionPasteNodeType.Unit => CBusCopyData.Project.Networks.SelectMany(x => x.Units.Select(y => (x.Address, y.Address))).ToDictionary(x => x.Item2, x => $"//{CBusCopyData.Project.Name}/{x.Item1}/p/{x.Item2}"),
                CommissionPasteNodeType.Group => CBusCopyData.Project.Networks.SelectMany(x => x.Applications.SelectMany(y => y.Groups.Select(z => (x.Address, y.Address, z.Address)))).ToDictionary(x => x.Item3, x => $"//{CBusCopyData.Project.Name}/{x.Item1}/{x.Item2}/{x.Item3}"),
                CommissionPasteNodeType.Level => CBusCopyData.Project.Networks.SelectMany(i => i.Applications.SelectMany(j => j.Groups.SelectMany(k => k.Levels.Select(l => (i.Address, j.Address, k.Address, l.Address))))).ToDictionary(x => x.Item4, x => $"//{CBusCopyData.Project.Name}/{x.Item1}/{x.Item2}/{x.Item3}/{x.Item4}"),
                _ => new Dictionary<int, string>()
            };
            return sourcenodes;
        }

        /// <summary>
        /// For Project, this clears the whole project whatever addresses holds. Device has no case
        /// and leaves the data as it is. Every other level replaces its array with a new array that
        /// omits the listed addresses. PasteNodeType keeps its old value afterwards.
        /// </summary>
        public void RemoveAddress(IEnumerable<int> addresses)
        {
            switch (PasteNodeType)
            {
                case CommissionPasteNodeType.UnSpecified:
                    break;

                case CommissionPasteNodeType.Project:
                    CBusCopyData.Project = null;
                    break;

                case CommissionPasteNodeType.Network:
                    CBusCopyData.Project.Networks = CBusCopyData.Project.Networks.Where(x => !addresses.Contains(x.Address)).ToArray();
                    break;

                case CommissionPasteNodeType.Application:
                    CBusCopyData.Project.Networks.SingleOrDefault().Applications = CBusCopyData.Project.Networks.SingleOrDefault().Applications.Where(x => !addresses.Contains(x.Address)).ToArray();
                    break;

                case CommissionPasteNodeType.Unit:
                    CBusCopyData.Project.Networks.SingleOrDefault().Units = CBusCopyData.Project.Networks.SingleOrDefault().Units.Where(x => !addresses.Contains(x.Address)).ToArray();
                    break;

                case CommissionPasteNodeType.Group:
                    CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Groups = CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Groups.Where(x => !addresses.Contains(x.Address)).ToArray();
                    break;

                case CommissionPasteNodeType.Level:
                    CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Groups.SingleOrDefault().Levels = CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Groups.SingleOrDefault().Levels.Where(x => !addresses.Contains(x.Address)).ToArray();
                    break;
            }
        }

        #endregion Private Methods
    }
}
