/*
 * Places the prefab in the water with Haven.Plaats and steps frames to check how a placed Warship
 * behaves: which colliders stay on, how the oars move at each speed, how the chest greep and lid
 * work with the hold, and where the captain's bench seats the player.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Drakenschip.Tests
{
    /// Een neergezette Warship: botsvormen, roeiers, kistdeksel, stuurbank en kistgreep.
    public class VarenTests
    {
        [Fact]
        public void AlleenDeBotsvormenVanHetModelEnDeWerkstukkenBotsen()
        {
            var prefab = Haven.Start();
            // A collider is added to the prefab's Romp before placing, so the test shows that a
            // collider of the model itself is switched off on the clone while the working parts
            // stay on.
            Haven.Deel(prefab, "Romp").gameObject.AddComponent<BoxCollider>(); // een botsvorm van het model zelf
            var schip = Haven.Plaats(prefab);

            var botsvormen = schip.GetComponentsInChildren<Collider>(true);
            Assert.False(Haven.Deel(schip, "Romp").GetComponent<Collider>().enabled);
            Assert.True(Haven.Deel(schip, "Stuurplek").GetComponent<Collider>().enabled);
            Assert.True(Haven.Deel(schip, "Kist").GetComponent<Collider>().enabled);
            Assert.True(Haven.Deel(schip, "Zitplek_1").GetComponent<Collider>().enabled);
            Assert.All(botsvormen.Where(c => c.name.StartsWith("Botsing_")), c => Assert.True(c.enabled));
            // The Botsing_ boxes, which are disabled on the prefab, are enabled on the clone, and
            // the Longship's own "collider" boxes are off.
            Assert.All(botsvormen.Where(c => c.name == "collider"), c => Assert.False(c.enabled));
            Assert.True(schip.GetComponent<Ship>().m_floatCollider.enabled);
            Assert.True(schip.GetComponentInChildren<Container>(true).GetComponent<Collider>().enabled);
            Assert.True(schip.GetComponentInChildren<ShipControlls>(true).GetComponent<Collider>().enabled);
        }

        [Fact]
        public void RoeispanenRoeienBijLangzaamEnRustenBijVolleVaart()
        {
            var schip = Haven.Plaats(Haven.Start());
            var spaan = Haven.Deel(schip, "Roeispaan_1");
            var rust = spaan.localRotation;
            // Traverse from HarmonyLib writes m_speed directly, so the test can set the speed
            // without steering.
            var snelheid = Traverse.Create(schip.GetComponent<Ship>()).Field("m_speed");

            snelheid.SetValue(Ship.Speed.Slow);
            Haven.Beelden(10);
            var stand = spaan.localRotation;
            Haven.Beelden(1);
            // At Slow the oar turns more than 0.5 degrees between two frames. After 30 frames at
            // Full it is back at its rest rotation, where a precision of 2 means under 0.005
            // degrees.
            Assert.True(Haven.Hoek(stand, spaan.localRotation) > 0.5);

            snelheid.SetValue(Ship.Speed.Full);
            Haven.Beelden(30);
            Assert.Equal(0.0, Haven.Hoek(rust, spaan.localRotation), 2);
        }

        [Fact]
        public void KistgreepOpentHetRuimEnHetDekselKlaptMee()
        {
            var schip = Haven.Plaats(Haven.Start());
            var ruim = schip.GetComponentInChildren<Container>(true);
            var deksel = Haven.Deel(schip, "Kistdeksel");
            var dicht = deksel.localRotation;
            var greep = Haven.Deel(schip, "Kist").GetComponent<KistGreep>();

            Assert.Equal("Warship hold", greep.GetHoverName());
            Assert.True(greep.Interact(Player.m_localPlayer, false, false));
            Assert.True(ruim.IsInUse());
            Haven.Beelden(30);
            // After 30 frames the lid stands 105 degrees from closed (Hoek is 2·acos|dot| in
            // degrees). A second Interact releases the hold and closes the lid.
            Assert.Equal(105.0, Haven.Hoek(dicht, deksel.localRotation), 1);

            greep.Interact(Player.m_localPlayer, false, false);
            Haven.Beelden(30);
            Assert.False(ruim.IsInUse());
            Assert.Equal(0.0, Haven.Hoek(dicht, deksel.localRotation), 2);
        }

        [Fact]
        public void DeKapiteinsbankStuurtHetSchip()
        {
            var schip = Haven.Plaats(Haven.Start());
            var stuur = schip.GetComponentInChildren<ShipControlls>(true);

            Assert.True(Haven.Deel(schip, "Stuurplek").GetComponent<StuurGreep>().Interact(Player.m_localPlayer, false, false));
            // Through the bench the player is attached to the ShipControlls attach point itself,
            // with the chair animation.
            Assert.Same(stuur.m_attachPoint, Player.m_localPlayer.m_attachPoint);
            Assert.Equal("attach_chair", Player.m_localPlayer.m_attachAnimation);
        }
    }
}
