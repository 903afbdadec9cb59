/*
 * Lists two trial limit kinds, one counted in days, one in runtime minutes.
 */
namespace TrialLicensing
{
    enum TrialLimit
    {
        Trial_Days, Runtime_Minutes
    }
}
