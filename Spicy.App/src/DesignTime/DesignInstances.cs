/*
 * Holds static sample instances that views can reference: a female participant, and a
 * ParticipantsViewModel built on a DesignGameService.
 */
using System.Diagnostics.CodeAnalysis;
using Spicy.App.Models;
using Spicy.App.Services;
using Spicy.App.ViewModels;

namespace Spicy.App.DesignTime
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public static class DesignInstances
    {
        public static readonly Participant Participant = new Participant()
        {
            Name = "Name here",
            Gender = Gender.Female
        };
        
        public static readonly ParticipantsViewModel ParticipantsViewModel = new ParticipantsViewModel(false, new DesignGameService());
        
    }
}
