/*
 * Immutable entry pairing a copied source address with the destination address and tag name it
 * maps to. CommissionPaste stores a collection of these in AlteredData.
 */
namespace IxneNor.CBus.Services
{
    public class RemappedPasteData
    {
        #region Constructors

        public RemappedPasteData(int sourceAddress, int destinationAddress, string destinationTagName)
        {
            SourceAddress = sourceAddress;
            DestinationAddress = destinationAddress;
            DestinationTagName = destinationTagName;
        }

        #endregion Constructors

        #region Public Properties

        public int SourceAddress { get; }

        public int DestinationAddress { get; }

        public string DestinationTagName { get; }

        #endregion Public Properties
    }
}
