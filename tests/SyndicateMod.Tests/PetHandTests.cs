/*
 * Tests of the pet hand features that take over the local player's pet: follow, chase, distort,
 * grab and a manual on-screen joystick. Only one mode runs at a time, so starting one ends
 * another, and Stop hands the pet back to its own behaviour. Some tests go through the window with
 * TestHost clicks, and others call the static PetHandFeatures API directly.
 */
using UnityEngine;
using Xunit;

namespace SyndicateMod.Tests
{
    public class PetHandTests
    {
        /// <summary>
        /// Read fresh on each use, since TestHost.Reset and the "pet" commands can change the
        /// current pet.
        /// </summary>
        private static Transform Pet => PlayerControl.LocalPlayer.cosmetics.currentPet.transform;

        [Fact]
        public void FollowMovesThePetTowardTheTarget()
        {
            TestHost.Reset();
            TestHost.Run("players Ann Bob", "move Bob 6 4");
            TestHost.Open("Pet Hand");
            TestHost.Click("Follow");
            TestHost.Run("frames 180");
            // After 180 frames the pet has to be within 0.1 of Bob's position shifted half a unit
            // left, and it follows the same offset after Bob moves.
            Assert.True(Vector2.Distance(Pet.position, new Vector2(5.5f, 4f)) < 0.1f);
            TestHost.Run("move Bob 0 -3", "frames 240");
            Assert.True(Vector2.Distance(Pet.position, new Vector2(-0.5f, -3f)) < 0.1f);
        }

        [Fact]
        public void OneModeAtATimeAndStopHandsThePetBack()
        {
            TestHost.Reset();
            TestHost.Run("players Ann Bob", "move Bob 3 3");
            PlayerControl bob = PlayerControl.AllPlayerControls[1];
            PetBehaviour pet = PlayerControl.LocalPlayer.cosmetics.currentPet;

            // Chase makes Bob a follow target and disables the pet's own behaviour.
            PetHandFeatures.Chase(bob);
            Assert.True(PetHandFeatures.IsFollow(bob.PlayerId));
            Assert.False(pet.enabled);

            // Distort ends the follow, and after a few frames the pet's scale is no longer 1.
            PetHandFeatures.ToggleDistort();
            Assert.False(PetHandFeatures.IsFollow(bob.PlayerId));
            TestHost.Run("frames 10");
            Assert.NotEqual(1f, Pet.localScale.x);

            // Grab turns distort off, puts the scale back to 1 and, after 60 frames, holds the pet
            // exactly on Bob at (3, 3).
            PetHandFeatures.Grab(bob);
            Assert.False(PetHandFeatures.Distort);
            Assert.Equal(1f, Pet.localScale.x);
            TestHost.Run("frames 60");
            Assert.Equal(3f, Pet.position.x);
            Assert.Equal(3f, Pet.position.y);

            // Stop re-enables the pet and clears Bob as a target.
            PetHandFeatures.Stop();
            Assert.True(pet.enabled);
            Assert.False(PetHandFeatures.IsTarget(bob.PlayerId));
        }

        [Fact]
        public void ManualJoystickSteersThePetAndCanBeMovedAndReset()
        {
            TestHost.Reset();
            TestHost.Run("players Ann Bob");
            TestHost.Open("Pet Hand");
            TestHost.Click("Manual Joystick");
            Vector3 start = Pet.position;
            // A 50-pixel drag to the right moves the pet more than half a unit right and leaves y
            // unchanged.
            TestHost.Run("drag 160 880 210 880");
            Assert.True(Pet.position.x > start.x + 0.5f);
            Assert.Equal(start.y, Pet.position.y);

            // A drag that starts inside the joystick box, 20 pixels from its corner, moves the box
            // by 300 right and 300 up. Reset Pos puts it back at 110, 830.
            TestHost.Run("drag 130 880 430 580");
            Assert.Contains("box 410 530 100 100 ", TestHost.Screen());
            TestHost.Click("Reset Pos");
            Assert.Contains("box 110 830 100 100 ", TestHost.Screen());
        }

        [Fact]
        public void JoystickSizeStaysWithin25And90()
        {
            TestHost.Reset();
            TestHost.Run("players Ann Bob");
            TestHost.Open("Pet Hand");
            // Ten "+" clicks stop at 90 and fifteen "-" clicks stop at 25. The static radius is
            // set back to 50 for later tests.
            for (int i = 0; i < 10; i++) TestHost.Click("+");
            Assert.Equal(90f, PetHandFeatures.JoystickRadius);
            for (int i = 0; i < 15; i++) TestHost.Click("-");
            Assert.Equal(25f, PetHandFeatures.JoystickRadius);
            PetHandFeatures.JoystickRadius = 50f;
        }

        [Fact]
        public void WithNoPetTheWindowSaysSoAndNoModeStarts()
        {
            TestHost.Reset();
            TestHost.Run("players Ann Bob", "pet off");
            TestHost.Open("Pet Hand");
            // Without a pet the window shows a hint, and Manual Joystick does not switch any mode
            // on. The pet is turned back on for later tests.
            Assert.Contains(TestHost.Screen(), l => l.EndsWith(" No pet equipped (equip a pet in wardrobe)"));
            TestHost.Click("Manual Joystick");
            Assert.False(PetHandFeatures.On);
            TestHost.Run("pet on");
        }
    }
}
