/*
 * Turns men and women flags into a Gender array for GameTask's derived properties.
 */
namespace Spicy.App.Models
{
    public static class Utils 
    {
        public static Gender[] GendersFromBools(bool men, bool women)
        {
            // Female comes first when both flags are set, the same order as Participant.PlaysWith
            // and the list converter; neither flag gives an empty array.
            if (women && men)
            {
                return new Gender[] { Gender.Female, Gender.Male };
            }
            else if (women && !men)
            {
                return new Gender[] { Gender.Female };
            }
            else if (!women && men)
            {
                return new Gender[] { Gender.Male};
            }
            else
            {
                return new Gender[] { };
            }
        }
    }
}
