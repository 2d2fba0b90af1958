/*
 * A player stored through SQLite under a Guid primary key, with a gender and the genders they play
 * with. The two flags feed a CachedValue that builds the PlaysWith array, and each setter
 * invalidates it only when the flag actually changes.
 */
using System;
using Meltezo.Common;
using SQLite;

namespace Spicy.App.Models
{
    public class Participant
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        
        public string Name { get; set; }

        public Gender Gender { get; set; }
        
        public bool PlaysWithMen { get => _playsWithMen; set { if (_playsWithMen != value) { _playsWithMen = value; PlaysWith.Invalidate(); } } }
        
        
        public bool PlaysWithWomen { get => _playsWithWomen; set { if (_playsWithWomen != value) { _playsWithWomen = value;  PlaysWith.Invalidate(); } } }

        private bool _playsWithMen;

        private bool _playsWithWomen;


        [Ignore]
        public CachedValue<Gender[]> PlaysWith { get; }

        public Participant()
        {
             // Assigned in the constructor, so setters run from object initialisers already find
             // it non-null. Both flags give [Female, Male], matching Utils.GendersFromBools.
             PlaysWith = new CachedValue<Gender[]>(() => PlaysWithWomen && PlaysWithMen ? new [] { Gender.Female, Gender.Male } : PlaysWithWomen ? new [] { Gender.Female } : PlaysWithMen ? new [] { Gender.Male } : new Gender[] { });
        }
    } 
}
