/*
 * A progress display set up with a current and maximum count, stepped up or down by one, then
 * closed with Finished.
 */
namespace IxneNor.CBus.Commission.Interfaces
{
    public interface ISplashScreen
    {
        void Initialise(int Current, int Max);

        void IncProgress();

        void DecProgress();

        void Finished();
    }
}
