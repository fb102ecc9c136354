/*
 * Holds the fixed sets of lines spoken under the name Newt, and the code that delivers one of them
 * as chat on the server while NewtEvents.IsBazaar reports true. Say checks the speech and chatter
 * settings and lets Pick choose an index that avoids repeating the last pick from the same array.
 * It then calls Send at once or after a delay. Send asks AnyoneCanTranslate, which scans every
 * player's survivor and items, whether to show the English or the Tongue text and in which color,
 * and formats it into rich-text tags through VoidColor, Plain and Waver. It sends the result
 * either to one NetworkUser as a NewtChatMessage or to everyone as broadcast chat, with a
 * NewtFxMessage on the first shopkeeper body found. The only mutable state is lastPicked, which
 * remembers each array's last index, and Speaking, which is true only while a broadcast is being
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NewtsBargain
{
    /// <summary>
    /// All members are static, and the data fields are initialized in textual order the first time
    /// the class is touched. Any exception during that initialization makes every later use of the
    /// class throw TypeInitializationException for the rest of the process. Two such exceptions are
    /// a repeated key in one of the dictionary initializers, which throws ArgumentException from
    /// Dictionary.Add, and a Solo array that indexes an array declared below it, which would still
    /// be null.
    /// </summary>
    internal static class NewtVoice
    {
        // Avoids a feedback loop if a hook above ever calls Say.
        internal static bool Speaking;

        /// <summary>
        /// Five pairs, so Pick returns an index from 0 to 4 and, once this array has a recorded
        /// pick, redraws any immediate repeat. The set is not in Essential, so with the Chatter
        /// setting off, Say speaks it only when a NetworkUser is given. No string here matches the
        /// pearl or void pattern, so Plain adds no colored spans; in the untranslated form every
        /// letter still gets Waver's offsets.
        /// </summary>
        internal static readonly Line[] Greet = new Line[] {
            new Line("Vëshaal. Far? No. Back.", "Traveler. You think you came far. You came back."),
            new Line("Säethïr. Rivers return. Sëiä.", "Again. Rivers return to where they began. So it is."),
            new Line("Vëshaal. Ënnuvaal waits here.", "Traveler. Time waits here."),
            new Line("Säethïr. Early, late. Same.", "Again. Early or late, it is the same here."),
            new Line("Vëshaal. Answers sought. Coins spent. Sëiä.", "Traveler. Many seek answers. Most spend coins. So it is."),
        };

        /// <summary>
        /// A separate five-entry array from Greet. Because lastPicked is keyed by array reference,
        /// a pick from Greet has no effect on which of these is avoided next, and the reverse also
        /// holds. Like Greet, it is outside Essential and holds no pearl or void words, so its only
        /// markup is the outer color, italics and, untranslated, the per-letter offsets.
        /// </summary>
        internal static readonly Line[] GreetLoop = new Line[] {
            new Line("Säethïr, vëshaal. Dhäl did not keep you. Ënnuvaal never does.", "Again, traveler. The road did not keep you. Time never does."),
            new Line("Back from the end, vëshaal. It is only another beginning. Sëiä.", "Back from the end, traveler. It is only another beginning. So it is."),
            new Line("Ënnuvaal turned a page, and here you are on it again.", "Time turned a page, and here you are on it again."),
            new Line("Säethïr. My shelves remember you, vëshaal. Sëiä.", "Again. My shelves remember you, traveler. So it is."),
            new Line("You reached the end of Dhäl and found its beginning, vëshaal.", "You reached the end of the road and found its beginning, traveler."),
        };

        /// <summary>
        /// Three entries, and listed in Essential, so Say speaks them even with Chatter off and no
        /// user given. Every second string begins with 'Pearls', which Plain matches and wraps in
        /// PearlYellow without a link or waver; the first strings have no match. With three
        /// entries, once index 0 was the last pick, the next pick lands on 1 or 2 with probability
        /// one half each.
        /// </summary>
        internal static readonly Line[] PearlLines = new Line[] {
            new Line("Thëssarïn. Fair. Väelith ūm.", "Pearls. Fair. The door is yours."),
            new Line("Thëssarïn for passage. Sëiä.", "Pearls for passage. So it is."),
            new Line("Thëssarïn kaë. Dhäl is yours. Walk wisely.", "Pearls given. The path is yours. Walk it wisely."),
        };

        /// <summary>
        /// Six entries, listed in Essential. Three of them carry void words. 'Nūllaveth' stays as
        /// written, while 'the void' or 'The void' is matched together with its article and
        /// rewritten by Plain to 'The Void'. Either way the word is colored VoidPurple, linked as
        /// newtvoid and wavered, even in the translated form. The other three entries pass through
        /// Plain with no colored span.
        /// </summary>
        internal static readonly Line[] PurifyLines = new Line[] {
            new Line("Ënnuvaal unwinds what Nūllaveth twisted. Sëiä.", "Time unwinds what the void twisted. So it is."),
            new Line("Back to before. Ënnuvaal remembers its shape.", "Back to before. Time remembers its shape."),
            new Line("The void borrows. Ënnuvaal collects. Sëiä.", "The void borrows. Time collects. So it is."),
            new Line("Turned back, vëshaal. As it was meant to be. Sëiä.", "Turned back, traveler. As it was meant to be. So it is."),
            new Line("Nūllaveth forgets. Ënnuvaal never does.", "The void forgets. Time never does."),
            new Line("An hour undone. It is yours again. Sëiä.", "An hour undone. It is yours again. So it is."),
        };

        /// <summary>
        /// Two entries, so after the first pick Pick always returns the other one: when the draw
        /// repeats the previous index, the offset can only be 1, which wraps to the other index.
        /// Both strings of both entries contain 'Pearls', so the word is yellow in either form and
        /// is never wavered. Not in Essential, so the Chatter switch silences broadcasts of it.
        /// </summary>
        internal static readonly Line[] TradeIntro = new Line[] {
            new Line("Pearls, vëshaal. Bring them, and we will mïnthar. Sëiä.", "Pearls, traveler. Bring them, and we will trade. So it is."),
            new Line("Bring me Pearls, vëshaal, and my shelves hold more than coin can buy. Sëiä.", "Bring me Pearls, traveler, and my shelves hold more than coin can buy. So it is."),
        };

        /// <summary>
        /// A single Line rather than an array. It cannot be handed to Say as it stands and has no
        /// slot in lastPicked. Neither of its strings matches the void or pearl pattern.
        /// </summary>
        internal static readonly Line NewFace = new Line("A new face. Ënnuvaal collects them, vëshaal.", "A new face. Time collects them, traveler.");

        /// <summary>
        /// CharacterLines has no MageBody key, so looking up that body name there finds nothing.
        /// These three fields are single Lines kept outside any dictionary, and none of their
        /// strings matches voidWord.
        /// </summary>
        internal static readonly Line ArtificerAlone = new Line("Ah. The one Ënnuvaal held. Welcome back, lïraëth.", "Ah. The one time held. Welcome back, freed one.");
        internal static readonly Line ArtificerWithCompany = new Line("Lïraëth. You brought company this time. Ënnuvaal approves. Sëiä.", "Freed one. You brought company this time. Time approves. So it is.");
        internal static readonly Line ArtificerStillFrozen = new Line("Lïraëth? And yet you are still frozen over there. Ënnuvaal plays its games again.", "Freed one? And yet you are still frozen over there. Time plays its games again.");

        // What Newt says when the listener's survivor walks in.
        internal static readonly Dictionary<string, Line> CharacterLines = new Dictionary<string, Line> {
            { "CommandoBody", new Line("You fight for the ones who sell the stars. Ënnuvaal has watched your kind fall from the sky before, vëshaal.",
                "You fight for the ones who sell the stars. Time has watched your kind fall from the sky before, traveler.") },
            { "NemCommandoBody", new Line("A familiar face, but not his story. Ënnuvaal knows the difference.",
                "A familiar face, but not his story. Time knows the difference.") },
            { "RobomandoBody", new Line("A machine wearing a soldier's purpose. Ënnuvaal judges the will, not the shape.",
                "A machine wearing a soldier's purpose. Time judges the will, not the shape.") },
            { "HuntressBody", new Line("Quiet steps, sharp eyes. Säalun watches hunters too, vëshaal.",
                "Quiet steps, sharp eyes. The moon watches hunters too, traveler.") },
            { "Bandit2Body", new Line("A thief in my shop. Bold. Keep your hands where Ënnuvaal can see them. Sëiä.",
                "A thief in my shop. Bold. Keep your hands where time can see them. So it is.") },
            { "ToolbotBody", new Line("Many arms, one purpose. You were built to carry. Carry well, vëshaal.",
                "Many arms, one purpose. You were built to carry. Carry well, traveler.") },
            { "HANDOverclockedBody", new Line("A janitor, fighting. Ënnuvaal has seen stranger work. Barely.",
                "A janitor, fighting. Time has seen stranger work. Barely.") },
            { "EngiBody", new Line("You build, and hide behind what you build. The väarun did the same. Sëiä.",
                "You build, and hide behind what you build. The brothers did the same. So it is.") },
            { "MercBody", new Line("Fast blade, faster mind. Ënnuvaal can barely keep up with you, vëshaal.",
                "Fast blade, faster mind. Time can barely keep up with you, traveler.") },
            { "NemMercBody", new Line("A blade from another tide of Ënnuvaal. You should not be here. Neither should I. Sëiä.",
                "A blade from another tide of time. You should not be here. Neither should I. So it is.") },
            { "TreebotBody", new Line("Root and steel, fused. The planet grows strange things, vëshaal.",
                "Root and steel, fused. The planet grows strange things, traveler.") },
            { "LoaderBody", new Line("Iron fists, steady heart. You came to build, not to fight. Ënnuvaal laughs at plans.",
                "Iron fists, steady heart. You came to build, not to fight. Time laughs at plans.") },
            { "MinerBody", new Line("You dig for treasure. The planet buries more than gold, vëshaal.",
                "You dig for treasure. The planet buries more than gold, traveler.") },
            { "CrocoBody", new Line("Caged once, free now. Ënnuvaal remembers your poison. Sëiä.",
                "Caged once, free now. Time remembers your poison. So it is.") },
            { "ChirrBody", new Line("You befriend the planet's children. Few do. Lïessaë walks with you, vëshaal.",
                "You befriend the planet's children. Few do. Fortune walks with you, traveler.") },
            { "CaptainBody", new Line("Captain of a ship that should not have come. Your orders do not reach Säalun, vëshaal.",
                "Captain of a ship that should not have come. Your orders do not reach the moon, traveler.") },
            { "Executioner2Body", new Line("Every kill feeds your weapon. Nūllaveth would approve. I do not. Sëiä.",
                "Every kill feeds your weapon. The void would approve. I do not. So it is.") },
            { "RocketSurvivorBody", new Line("Loud. Too loud for between Ënnuvaal. Mind my shelves, vëshaal.",
                "Loud. Too loud for between time. Mind my shelves, traveler.") },
            { "HereticBody", new Line("Kur-skan. Pieces of you scattered to both poles of Säalun, and still you fly. Sëiä.",
                "Kur-skan. Pieces of you scattered to both poles of the moon, and still you fly. So it is.") },
            { "RailgunnerBody", new Line("You see far, vëshaal. See farther. Ënnuvaal hides in the distance.",
                "You see far, traveler. See farther. Time hides in the distance.") },
            { "VoidSurvivorBody", new Line("A soldier, unmade by Nūllaveth. You escaped the simulation. Not the hunger. Sëiä.",
                "A soldier, unmade by the void. You escaped the simulation. Not the hunger. So it is.") },
            { "SeekerBody", new Line("You seek. Good. Ënnuvaal rewards those who ask, vëshaal.",
                "You seek. Good. Time rewards those who ask, traveler.") },
            { "FalseSonBody", new Line("Son of khöraan and Ǽurëlith. You wear one face, and carry another's rage. Which will you keep? Sëiä.",
                "Son of stone and gold. You wear one face, and carry another's rage. Which will you keep? So it is.") },
            { "ChefBody", new Line("A cook among warriors. Bring me something warm, vëshaal. Ënnuvaal is cold here.",
                "A cook among warriors. Bring me something warm, traveler. Time is cold here.") },
            { "DroneTechBody", new Line("You command the little machines. The Rüstaal watch how you treat them, vëshaal.",
                "You command the little machines. The metal ones watch how you treat them, traveler.") },
            { "DrifterBody", new Line("Freed from a prison of the Rüstaal. You keep what others throw away. Ënnuvaal does too.",
                "Freed from a prison of the metal ones. You keep what others throw away. Time does too.") },
            { "Enforcer2Body", new Line("Shield raised, vëshaal. Nothing here will strike you. Mostly. Sëiä.",
                "Shield raised, traveler. Nothing here will strike you. Mostly. So it is.") },
            { "AcolyteBody", new Line("Devotion brought you here, vëshaal. Ënnuvaal tests devotion. Sëiä.",
                "Devotion brought you here, traveler. Time tests devotion. So it is.") },
        };

        // Each survivor's lines shift as the run deepens, from the first
        // stage to the last.
        internal static readonly Dictionary<string, Line[]> CharacterStage = new Dictionary<string, Line[]> {
            { "CommandoBody", new Line[] {
                new Line("Those who sell the stars sent you for a lost ship. You found me instead, vëshaal.",
                    "Those who sell the stars sent you for a lost ship. You found me instead, traveler."),
                new Line("Still standing, soldier. Your pistols speak louder than your orders. Sëiä.",
                    "Still standing, soldier. Your pistols speak louder than your orders. So it is."),
                new Line("Halfway up the mountain, soldier. The view grows worse from here. Sëiä.",
                    "Halfway up the mountain, soldier. The view grows worse from here. So it is."),
                new Line("Säalun hangs low over you now. Soldiers march toward it. Few march back.",
                    "The moon hangs low over you now. Soldiers march toward it. Few march back."),
            } },
            { "MageBody", new Line[] {
                new Line("Fire and Ïlun, so early on Dhäl. Ënnuvaal remembers the cold, lïraëth.",
                    "Fire and frost, so early on the road. Time remembers the cold, freed one."),
                new Line("Your gauntlets hum, lïraëth. The High Court would be proud. Perhaps.",
                    "Your gauntlets hum, freed one. The High Court would be proud. Perhaps."),
                new Line("Ïlun follows you, lïraëth. It always will. Keep burning.",
                    "The cold follows you, freed one. It always will. Keep burning."),
                new Line("Säalun watched you freeze once. Burn brighter this time, lïraëth. Sëiä.",
                    "The moon watched you freeze once. Burn brighter this time, freed one. So it is."),
            } },
            { "NemCommandoBody", new Line[] {
                new Line("A soldier who already walked this Dhäl. Do you remember the ending?",
                    "A soldier who already walked this road. Do you remember the ending?"),
                new Line("Your blade remembers more than you do, vëshaal. Sëiä.",
                    "Your blade remembers more than you do, traveler. So it is."),
                new Line("This stretch of Dhäl feels familiar to you. I can tell. Sëiä.",
                    "This stretch of road feels familiar to you. I can tell. So it is."),
                new Line("You reached Säalun once before. It did not end well. Ënnuvaal gives you another try.",
                    "You reached the moon once before. It did not end well. Time gives you another try."),
            } },
            { "RobomandoBody", new Line[] {
                new Line("Small machine. Long Dhäl. Ënnuvaal is patient with the young.",
                    "Small machine. Long road. Time is patient with the young."),
                new Line("Still ticking. The Rüstaal would be curious about you, vëshaal.",
                    "Still ticking. The metal ones would be curious about you, traveler."),
                new Line("Your joints creak, little mëkhaal. Dhäl does not care. Oil them.",
                    "Your joints creak, little machine. The road does not care. Oil them."),
                new Line("A machine walking toward Säalun. Steel does not fear. Good. Sëiä.",
                    "A machine walking toward the moon. Steel does not fear. Good. So it is."),
            } },
            { "HuntressBody", new Line[] {
                new Line("Fresh tracks, thïrrava. Ūrthaal does not know you yet.",
                    "Fresh tracks, huntress. The planet does not know you yet."),
                new Line("Your arrows find their marks. The planet has started running from you. Sëiä.",
                    "Your arrows find their marks. The planet has started running from you. So it is."),
                new Line("The prey grows larger, huntress. So do your arrows. Sëiä.",
                    "The prey grows larger, huntress. So do your arrows. So it is."),
                new Line("Säalun is the greatest prey you will ever chase. Aim true.",
                    "The moon is the greatest prey you will ever chase. Aim true."),
            } },
            { "Bandit2Body", new Line[] {
                new Line("Early to rob me, skëlvar. Come back when you have something worth stealing.",
                    "Early to rob me, thief. Come back when you have something worth stealing."),
                new Line("Your pockets grow heavier. I count my shelves twice now. Sëiä.",
                    "Your pockets grow heavier. I count my shelves twice now. So it is."),
                new Line("Halfway rich, skëlvar. Halfway is the dangerous part.",
                    "Halfway rich, thief. Halfway is the dangerous part."),
                new Line("A king keeps his treasure on Säalun. Kings do not share, vëshaal.",
                    "A king keeps his treasure on the moon. Kings do not share, traveler."),
            } },
            { "ToolbotBody", new Line[] {
                new Line("Freshly unloaded. Do not drop your krätenn on my floor.",
                    "Freshly unloaded. Do not drop your crates on my floor."),
                new Line("Your cargo grows. Ënnuvaal measures you in crates, vëshaal. Sëiä.",
                    "Your cargo grows. Time measures you in crates, traveler. So it is."),
                new Line("Heavier load, steeper Dhäl. Your treads will hold. Probably. Sëiä.",
                    "Heavier load, steeper road. Your treads will hold. Probably. So it is."),
                new Line("A delivery to Säalun. He did not order you. He will sign for you anyway.",
                    "A delivery to the moon. He did not order you. He will sign for you anyway."),
            } },
            { "HANDOverclockedBody", new Line[] {
                new Line("Sweep quickly, janitor. Ënnuvaal leaves dust in every corner.",
                    "Sweep quickly, janitor. Time leaves dust in every corner."),
                new Line("Still working overtime. Your drones do the cleaning now? Sëiä.",
                    "Still working overtime. Your drones do the cleaning now? So it is."),
                new Line("The mess grows the deeper you go. Job security, düstaal.",
                    "The mess grows the deeper you go. Job security, janitor."),
                new Line("Säalun is a mess. Bring a bigger mop, vëshaal.",
                    "The moon is a mess. Bring a bigger mop, traveler."),
            } },
            { "EngiBody", new Line[] {
                new Line("Turrets already? You plan for a long Dhäl, vëshaal.",
                    "Turrets already? You plan for a long road, traveler."),
                new Line("Your machines grow. The väarun built too. Look where it led them. Sëiä.",
                    "Your machines grow. The brothers built too. Look where it led them. So it is."),
                new Line("Your tërraval have seen things now. They hold the line better for it.",
                    "Your turrets have seen things now. They hold the line better for it."),
                new Line("Säalun is full of things built to last. Yours will be tested there.",
                    "The moon is full of things built to last. Yours will be tested there."),
            } },
            { "MercBody", new Line[] {
                new Line("So early, and your blade is already red. Slow down. Ënnuvaal insists.",
                    "So early, and your blade is already red. Slow down. Time insists."),
                new Line("Faster every stage, vëshaal. Even Ënnuvaal takes notes. Sëiä.",
                    "Faster every stage, traveler. Even time takes notes. So it is."),
                new Line("Your blade is a blur now. The planet blinks, and you are past it. Sëiä.",
                    "Your blade is a blur now. The planet blinks, and you are past it. So it is."),
                new Line("A duel waits on Säalun. His hammer swings faster than it looks.",
                    "A duel waits on the moon. His hammer swings faster than it looks."),
            } },
            { "NemMercBody", new Line[] {
                new Line("You came from another ëbbaal. This one does not know you yet.",
                    "You came from another tide. This one does not know you yet."),
                new Line("Your blade drinks deeper here. Careful, vëshaal. Sëiä.",
                    "Your blade drinks deeper here. Careful, traveler. So it is."),
                new Line("This ëbbaal pulls harder the deeper you wade. Keep your footing.",
                    "This tide pulls harder the deeper you wade. Keep your footing."),
                new Line("Two tides meet on Säalun. Neither should be there.",
                    "Two tides meet on the moon. Neither should be there."),
            } },
            { "TreebotBody", new Line[] {
                new Line("A small sprout. The planet watches what you will become, vëshaal.",
                    "A small sprout. The planet watches what you will become, traveler."),
                new Line("Deeper roots now. You give of yourself to heal. Sëiä.",
                    "Deeper roots now. You give of yourself to heal. So it is."),
                new Line("Your branches are thick now. The planet leans on you. Sëiä.",
                    "Your branches are thick now. The planet leans on you. So it is."),
                new Line("A lïessaë climbing toward Säalun. Khöraan and steel wilt there. Will you?",
                    "A flower climbing toward the moon. Stone and steel wilt there. Will you?"),
            } },
            { "LoaderBody", new Line[] {
                new Line("A böraal, far from the site. Ūrthaal does not need building.",
                    "A builder, far from the site. The planet does not need building."),
                new Line("Your fists build momentum. Do not swing at my shelves, vëshaal. Sëiä.",
                    "Your fists build momentum. Do not swing at my shelves, traveler. So it is."),
                new Line("Halfway built. The hardest steel goes in last, böraal.",
                    "Halfway built. The hardest steel goes in last, builder."),
                new Line("Säalun was built, and never finished. Bring your hook.",
                    "The moon was built, and never finished. Bring your hook."),
            } },
            { "MinerBody", new Line[] {
                new Line("Shallow digging, vëshaal. The good things lie deeper.",
                    "Shallow digging, traveler. The good things lie deeper."),
                new Line("Deeper now. You smell Ǽurëlith. So does Ënnuvaal. Sëiä.",
                    "Deeper now. You smell gold. So does time. So it is."),
                new Line("Past the topsoil now. Ūrthaal grumbles when you dig this deep.",
                    "Past the topsoil now. The planet grumbles when you dig this deep."),
                new Line("Säalun's depths hold more than ore. Dig carefully, vëshaal.",
                    "The moon's depths hold more than ore. Dig carefully, traveler."),
            } },
            { "CrocoBody", new Line[] {
                new Line("You walk like the bars are still there, väar. Ënnuvaal sees the shape they left. Sëiä.",
                    "You walk like the bars are still there, brother. Time sees the shape they left. So it is."),
                new Line("The door stood open long ago. Still, you count the steps to it, väar.",
                    "The door stood open long ago. Still, you count the steps to it, brother."),
                new Line("A cage taught you where Ūrthaal ends. Ūrthaal has no such edge. That frightens you. Sëiä.",
                    "A cage taught you where the planet ends. The planet has no such edge. That frightens you. So it is."),
                new Line("Säalun holds a king who built bars from his own hatred and called them a throne. Do not build yours, väar. Sëiä.",
                    "The moon holds a king who built bars from his own hatred and called them a throne. Do not build yours, brother. So it is."),
            } },
            { "ChirrBody", new Line[] {
                new Line("Ūrthaal's children greet you, ämïr. Not all of them stay friendly.",
                    "The planet's children greet you, friend. Not all of them stay friendly."),
                new Line("More friends at your side. The planet's children speak of you. Sëiä.",
                    "More friends at your side. The planet's children speak of you. So it is."),
                new Line("Your friends follow you deeper. Few would. Sëiä.",
                    "Your friends follow you deeper. Few would. So it is."),
                new Line("Säalun's children are not like the planet's. They will not be befriended.",
                    "The moon's children are not like the planet's. They will not be befriended."),
            } },
            { "CaptainBody", new Line[] {
                new Line("A captain without a deck. Your crew is scattered, vëshaal.",
                    "A captain without a deck. Your crew is scattered, traveler."),
                new Line("Beacons from above, captain. Your ship still answers. For now. Sëiä.",
                    "Beacons from above, captain. Your ship still answers. For now. So it is."),
                new Line("The beacons fall faster now, vöranth. Your ship knows you are close.",
                    "The beacons fall faster now, captain. Your ship knows you are close."),
                new Line("Säalun pulled your ship down, captain. Now you climb to meet it.",
                    "The moon pulled your ship down, captain. Now you climb to meet it."),
            } },
            { "Executioner2Body", new Line[] {
                new Line("Your weapon is hungry already. Feed it slowly, vëshaal.",
                    "Your weapon is hungry already. Feed it slowly, traveler."),
                new Line("Your charges stack higher. The planet's creatures grow fewer. Sëiä.",
                    "Your charges stack higher. The planet's creatures grow fewer. So it is."),
                new Line("The planet goes quiet when you pass. Your weapon prefers it loud. Sëiä.",
                    "The planet goes quiet when you pass. Your weapon prefers it loud. So it is."),
                new Line("Säalun's guardians are many. Your weapon will feast.",
                    "The moon's guardians are many. Your weapon will feast."),
            } },
            { "RocketSurvivorBody", new Line[] {
                new Line("Explosions this early. Ënnuvaal covers its ears, vëshaal.",
                    "Explosions this early. Time covers its ears, traveler."),
                new Line("Louder still. My shelves are rattling. Sëiä.",
                    "Louder still. My shelves are rattling. So it is."),
                new Line("Half of Ūrthaal heard you. The other half will soon.",
                    "Half the planet heard you. The other half will soon."),
                new Line("Bring your biggest rocket to Säalun. He will not be impressed. Bring it anyway.",
                    "Bring your biggest rocket to the moon. He will not be impressed. Bring it anyway."),
            } },
            { "HereticBody", new Line[] {
                new Line("Kur-skan. Four heresies, one body. Ūrthaal does not know what to make of you.",
                    "Kur-skan. Four heresies, one body. The planet does not know what to make of you."),
                new Line("Säalun calls to its stolen pieces. Do you hear it, Kur-skan? Sëiä.",
                    "The moon calls to its stolen pieces. Do you hear it, Kur-skan? So it is."),
                new Line("Your heresies grow restless the closer you get. Sëiä.",
                    "Your heresies grow restless the closer you get. So it is."),
                new Line("Back to Säalun, where your heresies were born. He will want them back.",
                    "Back to the moon, where your heresies were born. He will want them back."),
            } },
            { "RailgunnerBody", new Line[] {
                new Line("Scope steady, vëshaal. The planet is wide, but you see all of it.",
                    "Scope steady, traveler. The planet is wide, but you see all of it."),
                new Line("Every shot lands. The creatures hide behind khöraan now. Sëiä.",
                    "Every shot lands. The creatures hide behind stone now. So it is."),
                new Line("The targets grow bigger in your vëstraal. Fewer misses. Not that you miss.",
                    "The targets grow bigger in your scope. Fewer misses. Not that you miss."),
                new Line("Säalun is far. Not too far for you.",
                    "The moon is far. Not too far for you."),
            } },
            { "VoidSurvivorBody", new Line[] {
                new Line("Nūllaveth still whispers to you. Do not listen too long.",
                    "The Void still whispers to you. Do not listen too long."),
                new Line("Your corruption grows. Hold on to yourself, vëshaal. Sëiä.",
                    "Your corruption grows. Hold on to yourself, traveler. So it is."),
                new Line("Nūllaveth tugs harder this deep. Do not let go of yourself.",
                    "The Void tugs harder this deep. Do not let go of yourself."),
                new Line("Säalun sits closer to Nūllaveth than he admits. You will feel it there.",
                    "The moon sits closer to The Void than he admits. You will feel it there."),
            } },
            { "SeekerBody", new Line[] {
                new Line("Still searching? Answers come slowly, ësyrën.",
                    "Still searching? Answers come slowly, seeker."),
                new Line("Your chakras bloom. Your Dhäl narrows. Good. Sëiä.",
                    "Your chakras bloom. Your path narrows. Good. So it is."),
                new Line("Your questions grow sharper. The answers grow quieter. Sëiä.",
                    "Your questions grow sharper. The answers grow quieter. So it is."),
                new Line("What you seek waits above. Or below. Ënnuvaal will not say.",
                    "What you seek waits above. Or below. Time will not say."),
            } },
            { "FalseSonBody", new Line[] {
                new Line("Son of khöraan and Ǽurëlith. Shaped by devoted hands, woken by a golden heart. Sëiä.",
                    "Son of stone and gold. Shaped by devoted hands, woken by a golden heart. So it is."),
                new Line("Hatred in one hand, passion in the other. Carry both carefully, son. Sëiä.",
                    "Hatred in one hand, passion in the other. Carry both carefully, son. So it is."),
                new Line("Khöraan grows heavy the deeper you walk, son. You carry it well. Sëiä.",
                    "Stone grows heavy the deeper you walk, son. You carry it well. So it is."),
                new Line("The one whose rage you carry waits on Säalun. Will you give it back?",
                    "The one whose rage you carry waits on the moon. Will you give it back?"),
            } },
            { "ChefBody", new Line[] {
                new Line("The kitchen opens ëarvun. What is on the menu, brävel?",
                    "The kitchen opens early. What is on the menu, cook?"),
                new Line("You season your enemies well. The planet tastes of smoke now. Sëiä.",
                    "You season your enemies well. The planet tastes of smoke now. So it is."),
                new Line("The ingredients grow wilder. So does your cooking. Sëiä.",
                    "The ingredients grow wilder. So does your cooking. So it is."),
                new Line("Cook for Säalun. He has not eaten in eons. Perhaps that is the problem.",
                    "Cook for the moon. He has not eaten in eons. Perhaps that is the problem."),
            } },
            { "DroneTechBody", new Line[] {
                new Line("Few fïlliän yet, operator. Build them carefully.",
                    "Few drones yet, operator. Build them carefully."),
                new Line("Your machines multiply. The Rüstaal watch closer now. Sëiä.",
                    "Your machines multiply. The metal ones watch closer now. So it is."),
                new Line("Your fïlliän fly tighter now. Ūrthaal watches the sky.",
                    "Your flock flies tighter now. The planet watches the sky."),
                new Line("Säalun has machines of its own. They will not answer to you.",
                    "The moon has machines of its own. They will not answer to you."),
            } },
            { "DrifterBody", new Line[] {
                new Line("Collecting scraps already. Ënnuvaal collects too.",
                    "Collecting scraps already. Time collects too."),
                new Line("A heavier pack, vëshaal. What will you keep? What will you let go? Sëiä.",
                    "A heavier pack, traveler. What will you keep? What will you let go? So it is."),
                new Line("Your bag is full, and Dhäl is long. Choose what stays.",
                    "Your bag is full, and the road is long. Choose what stays."),
                new Line("Säalun holds the best scraps. And the worst guard.",
                    "The moon holds the best scraps. And the worst guard."),
            } },
            { "Enforcer2Body", new Line[] {
                new Line("Ärvaal up, so ëarvun. Good habits.",
                    "Shield up, so early. Good habits."),
                new Line("Your shield is dented. My shelves are not. Keep it that way. Sëiä.",
                    "Your shield is dented. My shelves are not. Keep it that way. So it is."),
                new Line("More dents, and still standing. The ärvaal holds. So does the hand behind it.",
                    "More dents, and still standing. The shield holds. So does the hand behind it."),
                new Line("Säalun tests every wall. Hold, vëshaal.",
                    "The moon tests every wall. Hold, traveler."),
            } },
            { "AcolyteBody", new Line[] {
                new Line("Devoted from the first step. Dhäl will test that.",
                    "Devoted from the first step. The road will test that."),
                new Line("Your faith is steady. The planet bends to it, a little. Sëiä.",
                    "Your faith is steady. The planet bends to it, a little. So it is."),
                new Line("Dhäl tests your faith, and it holds. For now. Sëiä.",
                    "The road tests your faith, and it holds. For now. So it is."),
                new Line("Säalun has gods of its own. Do not pray to them, vëshaal.",
                    "The moon has gods of its own. Do not pray to them, traveler."),
            } },
        };

        /// <summary>
        /// Maps the same 29 body names as CharacterStage, MageBody included, to four arrays of
        /// three lines each. Reading an outer index of 4 or an inner index of 3 throws
        /// IndexOutOfRangeException. Each inner array is its own object, so passing one to Say
        /// gives it a separate lastPicked slot, and Pick avoids repeats only within that group.
        /// 'The Void' keeps its capitals through Plain, while 'the void' and 'The void' are
        /// rewritten to 'The Void'. A duplicated key here would throw during type initialization.
        /// </summary>
        internal static readonly Dictionary<string, Line[][]> CharacterLoop = new Dictionary<string, Line[][]> {
            { "CommandoBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr, soldier. The stars stopped waiting for your report long ago. Sëiä.",
                        "Again, soldier. The stars stopped waiting for your report long ago. So it is."),
                    new Line("Säethïr, soldier. Same pistols, different you. Sëiä.",
                        "Again, soldier. Same pistols, different you. So it is."),
                    new Line("Another tour. The stars send no relief, so you send yourself. Sëiä.",
                        "Another tour. The stars send no relief, so you send yourself. So it is."),
                },
                new Line[] {
                    new Line("Ënnuvaal knows your face by now, soldier. It still cannot learn your name.",
                        "Time knows your face by now, soldier. It still cannot learn your name."),
                    new Line("Those who sell the stars count you as lost. Ënnuvaal counts you as returning.",
                        "Those who sell the stars count you as lost. Time counts you as returning."),
                    new Line("Your pistols never cool, soldier. Ūrthaal never stops sending targets.",
                        "Your pistols never cool, soldier. The planet never stops sending targets."),
                },
                new Line[] {
                    new Line("Deeper, säethïr. You know every ridge of Dhäl now, soldier.",
                        "Deeper, again. You know every ridge of this road now, soldier."),
                    new Line("Orders are for those who expect to return. You stopped expecting. Sëiä.",
                        "Orders are for those who expect to return. You stopped expecting. So it is."),
                    new Line("A soldier who keeps marching becomes the march itself, vëshaal.",
                        "A soldier who keeps marching becomes the march itself, traveler."),
                },
                new Line[] {
                    new Line("Säalun has seen you climb before. It still braces itself.",
                        "The moon has seen you climb before. It still braces itself."),
                    new Line("Säalun again, soldier. You know where he stands. He knows where you will.",
                        "The moon again, soldier. You know where he stands. He knows where you will."),
                    new Line("The last march of this loop. Make it count, soldier. Sëiä.",
                        "The last march of this loop. Make it count, soldier. So it is."),
                },
            } },
            { "MageBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr, lïraëth. Ënnuvaal could not keep you then. It cannot hold you now.",
                        "Again, freed one. Time could not keep you then. It cannot hold you now."),
                    new Line("Säethïr, lïraëth. Ïlun does not get a second chance.",
                        "Again, freed one. The cold does not get a second chance."),
                    new Line("Fresh snow on Dhäl, lïraëth. Melt it. Sëiä.",
                        "Fresh snow on the road, freed one. Melt it. So it is."),
                },
                new Line[] {
                    new Line("The High Court never taught this lesson, lïraëth. Ënnuvaal does.",
                        "The High Court never taught this lesson, freed one. Time does."),
                    new Line("Every loop, your fire burns hotter. Ënnuvaal warms its hands. Sëiä.",
                        "Every loop, your fire burns hotter. Time warms its hands. So it is."),
                    new Line("Your gauntlets remember every loop, lïraëth. They hum louder now.",
                        "Your gauntlets remember every loop, freed one. They hum louder now."),
                },
                new Line[] {
                    new Line("Ïlun calls your name each loop. Each loop, you answer with fire. Sëiä.",
                        "The cold calls your name each loop. Each loop, you answer with fire. So it is."),
                    new Line("Fire melts, frost holds. You carry both, lïraëth. Ënnuvaal envies the balance.",
                        "Fire melts, frost holds. You carry both, freed one. Time envies the balance."),
                    new Line("The brightest mind among the stars, walking in circles. Ënnuvaal finds it funny. I do not.",
                        "The brightest mind among the stars, walking in circles. Time finds it funny. I do not."),
                },
                new Line[] {
                    new Line("Säalun, säethïr. It froze you once, lïraëth. Never again.",
                        "The moon, again. It froze you once, freed one. Never again."),
                    new Line("He waits on Säalun, and he remembers you. Burn brighter, lïraëth. Sëiä.",
                        "He waits on the moon, and he remembers you. Burn brighter, freed one. So it is."),
                    new Line("Ïlun is strongest near Säalun. So are you, lïraëth.",
                        "The cold is strongest near the moon. So are you, freed one."),
                },
            } },
            { "NemCommandoBody", new Line[][] {
                new Line[] {
                    new Line("You loop as I do. Perhaps that is why you keep coming here. Sëiä.",
                        "You loop as I do. Perhaps that is why you keep coming here. So it is."),
                    new Line("Another ending, another start. You know Ënnuvaal better than most.",
                        "Another ending, another start. You know time better than most."),
                    new Line("Säethïr. One of you is enough for Ënnuvaal. It keeps sending two.",
                        "Again. One of you is enough for time. It keeps sending two."),
                },
                new Line[] {
                    new Line("Your sword has seen more loops than my shelves, vëshaal. Sëiä.",
                        "Your sword has seen more loops than my shelves, traveler. So it is."),
                    new Line("Each loop, your memory and Ūrthaal disagree a little more. Sëiä.",
                        "Each loop, your memory and the planet disagree a little more. So it is."),
                    new Line("You walk this Dhäl like a soldier who already read the ending.",
                        "You walk this road like a soldier who already read the ending."),
                },
                new Line[] {
                    new Line("You have seen this loop end before. Do not tell me how. Sëiä.",
                        "You have seen this loop end before. Do not tell me how. So it is."),
                    new Line("Ënnuvaal frayed you once, vëshaal. You tied the ends back yourself.",
                        "Time frayed you once, traveler. You tied the ends back yourself."),
                    new Line("Two stories, one soldier. Ënnuvaal reads them both. Sëiä.",
                        "Two stories, one soldier. Time reads them both. So it is."),
                },
                new Line[] {
                    new Line("Säalun again. Last time, it ended badly. This time, Ënnuvaal is curious.",
                        "The moon again. Last time, it ended badly. This time, time is curious."),
                    new Line("You know the way to Säalun better than its builder, vëshaal.",
                        "You know the way to the moon better than its builder, traveler."),
                    new Line("Säalun did not break you then. It will not now. Sëiä.",
                        "The moon did not break you then. It will not now. So it is."),
                },
            } },
            { "RobomandoBody", new Line[][] {
                new Line[] {
                    new Line("Wound up and sent around, säethïr. Ënnuvaal admires a good mechanism.",
                        "Wound up and sent around again. Time admires a good mechanism."),
                    new Line("Gears turn, gears return. Ënnuvaal hums along with you.",
                        "Gears turn, gears return. Time hums along with you."),
                    new Line("Rebooted, little mëkhaal? No. You never shut down. Sëiä.",
                        "Rebooted, little machine? No. You never shut down. So it is."),
                },
                new Line[] {
                    new Line("Still running, little machine. Your battery outlasts the planet. Sëiä.",
                        "Still running, little machine. Your battery outlasts the planet. So it is."),
                    new Line("Rust is only Ënnuvaal saying hello, little mëkhaal.",
                        "Rust is only time saying hello, little machine."),
                    new Line("The Rüstaal would call you primitive, mëkhaal. They have never looped. Sëiä.",
                        "The metal ones would call you primitive, machine. They have never looped. So it is."),
                },
                new Line[] {
                    new Line("Säethïr. Your circuits hum the same song every loop. I have learned the words. Sëiä.",
                        "Again. Your circuits hum the same song every loop. I have learned the words. So it is."),
                    new Line("A soldier's purpose, a mëkhaal's patience. Ënnuvaal likes the pairing.",
                        "A soldier's purpose, a machine's patience. Time likes the pairing."),
                    new Line("Deeper, and your gears do not slow, mëkhaal. Good. Sëiä.",
                        "Deeper, and your gears do not slow, machine. Good. So it is."),
                },
                new Line[] {
                    new Line("Säalun again, little mëkhaal. Steel still does not fear.",
                        "The moon again, little machine. Steel still does not fear."),
                    new Line("He built things on Säalun too, mëkhaal. None of them loop like you.",
                        "He built things on the moon too, machine. None of them loop like you."),
                    new Line("Wind yourself tight, mëkhaal. Säalun is close. Sëiä.",
                        "Wind yourself tight, machine. The moon is close. So it is."),
                },
            } },
            { "HuntressBody", new Line[][] {
                new Line[] {
                    new Line("The hunt circles back. Even Säalun cannot hide from a patient hunter.",
                        "The hunt circles back. Even the moon cannot hide from a patient hunter."),
                    new Line("Your quiver refills. The planet's creatures never learn. Sëiä.",
                        "Your quiver refills. The planet's creatures never learn. So it is."),
                    new Line("Fresh tracks again, thïrrava. Ūrthaal still pretends not to know you.",
                        "Fresh tracks again, huntress. The planet still pretends not to know you."),
                },
                new Line[] {
                    new Line("Ūrthaal's creatures tell stories about you now, thïrrava. Sëiä.",
                        "The planet's creatures tell stories about you now, huntress. So it is."),
                    new Line("Every loop, the trail is fresh. Every loop, you read it faster, thïrrava.",
                        "Every loop, the trail is fresh. Every loop, you read it faster, huntress."),
                    new Line("Quiet steps, säethïr. The prey hears them anyway now.",
                        "Quiet steps, again. The prey hears them anyway now."),
                },
                new Line[] {
                    new Line("The prey grows larger each loop, thïrrava. So does the hunter. Sëiä.",
                        "The prey grows larger each loop, huntress. So does the hunter. So it is."),
                    new Line("A hunter who never rests becomes the forest, vëshaal.",
                        "A hunter who never rests becomes the forest, traveler."),
                    new Line("Ënnuvaal is the oldest prey, thïrrava. Even you cannot catch it.",
                        "Time is the oldest prey, huntress. Even you cannot catch it."),
                },
                new Line[] {
                    new Line("Säethïr, huntress. Säalun watched your last hunt. It is nervous now.",
                        "Again, huntress. The moon watched your last hunt. It is nervous now."),
                    new Line("Säalun's prey cannot outrun you. Ënnuvaal barely can.",
                        "The moon's prey cannot outrun you. Time barely can."),
                    new Line("The great prey waits on Säalun again. Draw slowly, thïrrava. Sëiä.",
                        "The great prey waits on the moon again. Draw slowly, huntress. So it is."),
                },
            } },
            { "Bandit2Body", new Line[][] {
                new Line[] {
                    new Line("Säethïr, skëlvar. Ënnuvaal cannot be pickpocketed. I have checked. Sëiä.",
                        "Again, thief. Time cannot be pickpocketed. I have checked. So it is."),
                    new Line("Back for more, skëlvar? I keep nothing worth taking. Mostly.",
                        "Back for more, thief? I keep nothing worth taking. Mostly."),
                    new Line("Empty pockets again, skëlvar. Ënnuvaal took your last haul.",
                        "Empty pockets again, thief. Time took your last haul."),
                },
                new Line[] {
                    new Line("Säethïr. Every loop your bounty grows. So does mine. Sëiä.",
                        "Again. Every loop your bounty grows. So does mine. So it is."),
                    new Line("You stole a loop from Ënnuvaal, skëlvar. It wants it back. Sëiä.",
                        "You stole a loop from time, thief. It wants it back. So it is."),
                    new Line("Your knife is quicker than my eyes now, skëlvar. I count twice.",
                        "Your knife is quicker than my eyes now, thief. I count twice."),
                },
                new Line[] {
                    new Line("Säethïr. Your hat has seen more vaults than my shelves.",
                        "Again. Your hat has seen more vaults than my shelves."),
                    new Line("Some debts Ënnuvaal never collects. Yours is not one of them, skëlvar.",
                        "Some debts time never collects. Yours is not one of them, thief."),
                    new Line("The deeper the vault, the sweeter the haul. Careful, skëlvar. Sëiä.",
                        "The deeper the vault, the sweeter the haul. Careful, thief. So it is."),
                },
                new Line[] {
                    new Line("A king keeps his treasure on Säalun, säethïr. He still does not share.",
                        "A king keeps his treasure on the moon, again. He still does not share."),
                    new Line("You robbed Säalun once, skëlvar. He has changed the locks.",
                        "You robbed the moon once, thief. He has changed the locks."),
                    new Line("Säalun is close. Hands where Ënnuvaal can see them, skëlvar. Sëiä.",
                        "The moon is close. Hands where time can see them, thief. So it is."),
                },
            } },
            { "ToolbotBody", new Line[][] {
                new Line[] {
                    new Line("Round trip, säethïr. Even freight returns to the dock. Sëiä.",
                        "Round trip, again. Even freight returns to the dock. So it is."),
                    new Line("Restocked. Reloaded. Rerouted. Sëiä.",
                        "Restocked. Reloaded. Rerouted. So it is."),
                    new Line("Unloaded, säethïr. Do not drop your krätenn on my floor this time.",
                        "Unloaded, again. Do not drop your crates on my floor this time."),
                },
                new Line[] {
                    new Line("Your treads leave grooves in Ënnuvaal. Wipe them off my floor.",
                        "Your treads leave grooves in time. Wipe them off my floor."),
                    new Line("Säethïr. Your manifest grows longer than Ënnuvaal's. Sëiä.",
                        "Again. Your manifest grows longer than time's. So it is."),
                    new Line("Krätenn in, krätenn out. Ënnuvaal keeps the receipts.",
                        "Crates in, crates out. Time keeps the receipts."),
                },
                new Line[] {
                    new Line("No breaks, no rest, no complaints. Ënnuvaal admires a good worker.",
                        "No breaks, no rest, no complaints. Time admires a good worker."),
                    new Line("Heavier every loop, mëkhaal. Ūrthaal groans under your treads. Sëiä.",
                        "Heavier every loop, machine. The planet groans under your treads. So it is."),
                    new Line("Four arms, one route. You could drive it blind now, vëshaal.",
                        "Four arms, one route. You could drive it blind now, traveler."),
                },
                new Line[] {
                    new Line("Another delivery to Säalun. He still did not order you. Sëiä.",
                        "Another delivery to the moon. He still did not order you. So it is."),
                    new Line("Säalun is close. Sign here, mëkhaal. Ënnuvaal always collects.",
                        "The moon is close. Sign here, machine. Time always collects."),
                    new Line("Fragile cargo, säethïr. Handle Säalun with care.",
                        "Fragile cargo, again. Handle the moon with care."),
                },
            } },
            { "HANDOverclockedBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr? The planet will not stay clean. Ënnuvaal makes sure of it. Sëiä.",
                        "Again? The planet will not stay clean. Time makes sure of it. So it is."),
                    new Line("The dust returns. So do you. A fair fight. Sëiä.",
                        "The dust returns. So do you. A fair fight. So it is."),
                    new Line("New shift, düstaal. Same mess.",
                        "New shift, janitor. Same mess."),
                },
                new Line[] {
                    new Line("Overtime, säethïr. Ënnuvaal does not pay hourly, janitor.",
                        "Overtime, again. Time does not pay hourly, janitor."),
                    new Line("Your drones hum while they heal. Ënnuvaal finds it soothing. Sëiä.",
                        "Your drones hum while they heal. Time finds it soothing. So it is."),
                    new Line("Ūrthaal makes messes faster than you clean them. Säethïr, düstaal.",
                        "The planet makes messes faster than you clean them. Again, janitor."),
                },
                new Line[] {
                    new Line("Ënnuvaal has seen many workers retire. Not you, düstaal.",
                        "Time has seen many workers retire. Not you, janitor."),
                    new Line("Your hammer sweeps wider every loop, düstaal. The dust fears you. Sëiä.",
                        "Your hammer sweeps wider every loop, janitor. The dust fears you. So it is."),
                    new Line("Deep cleaning, vëshaal. The deepest corners hold the worst.",
                        "Deep cleaning, traveler. The deepest corners hold the worst."),
                },
                new Line[] {
                    new Line("Säalun, säethïr. Still a mess, düstaal.",
                        "The moon, again. Still a mess, janitor."),
                    new Line("He never cleans up after himself on Säalun. Someone must. Sëiä.",
                        "He never cleans up after himself on the moon. Someone must. So it is."),
                    new Line("Bring the big mop, düstaal. Säalun is close.",
                        "Bring the big mop, janitor. The moon is close."),
                },
            } },
            { "EngiBody", new Line[][] {
                new Line[] {
                    new Line("Back with blueprints from the last loop. Ënnuvaal approves of iteration.",
                        "Back with blueprints from the last loop. Time approves of iteration."),
                    new Line("Version two. Version three. Ënnuvaal stopped counting. Sëiä.",
                        "Version two. Version three. Time stopped counting. So it is."),
                    new Line("New loop, new plans. Same tërraval, vëshaal.",
                        "New loop, new plans. Same turrets, traveler."),
                },
                new Line[] {
                    new Line("Your tërraval remember the last loop. Do you?",
                        "Your turrets remember the last loop. Do you?"),
                    new Line("Each loop, a better design. Each loop, the same enemies. Sëiä.",
                        "Each loop, a better design. Each loop, the same enemies. So it is."),
                    new Line("Säethïr. Your tërraval aim before you do now.",
                        "Again. Your turrets aim before you do now."),
                },
                new Line[] {
                    new Line("The väarun never finished their work either, vëshaal.",
                        "The brothers never finished their work either, traveler."),
                    new Line("Every wall you build, Ënnuvaal tests. They hold longer now. Sëiä.",
                        "Every wall you build, time tests. They hold longer now. So it is."),
                    new Line("Deeper, and your tërraval still outnumber your worries.",
                        "Deeper, and your turrets still outnumber your worries."),
                },
                new Line[] {
                    new Line("Säalun was built by better hands than yours. Not by much, vëshaal.",
                        "The moon was built by better hands than yours. Not by much, traveler."),
                    new Line("Säalun again. Bring the turrets that worked last time. Sëiä.",
                        "The moon again. Bring the turrets that worked last time. So it is."),
                    new Line("His machines do not iterate, vëshaal. Yours do. That is your edge.",
                        "His machines do not iterate, traveler. Yours do. That is your edge."),
                },
            } },
            { "MercBody", new Line[][] {
                new Line[] {
                    new Line("You cut through Ënnuvaal itself, it seems. Säethïr. Sëiä.",
                        "You cut through time itself, it seems. Again. So it is."),
                    new Line("Säethïr, and faster. Soon you will arrive before you leave. Sëiä.",
                        "Again, and faster. Soon you will arrive before you leave. So it is."),
                    new Line("A new loop, and your blade is already drawn, vëshaal.",
                        "A new loop, and your blade is already drawn, traveler."),
                },
                new Line[] {
                    new Line("Your blade has cut this Dhäl before. It knows the way.",
                        "Your blade has cut this road before. It knows the way."),
                    new Line("Ënnuvaal tried to follow your blade once. It got dizzy. Sëiä.",
                        "Time tried to follow your blade once. It got dizzy. So it is."),
                    new Line("Säethïr. Your blade is quieter now. The quiet ones are the most dangerous.",
                        "Again. Your blade is quieter now. The quiet ones are the most dangerous."),
                },
                new Line[] {
                    new Line("Every loop, a little more of you becomes the blade. Careful, vëshaal.",
                        "Every loop, a little more of you becomes the blade. Careful, traveler."),
                    new Line("Speed is a way of standing still while Ënnuvaal moves. Sëiä.",
                        "Speed is a way of standing still while time moves. So it is."),
                    new Line("Deeper, and still you do not blink, vëshaal.",
                        "Deeper, and still you do not blink, traveler."),
                },
                new Line[] {
                    new Line("His hammer waits on Säalun, säethïr. You know its rhythm now.",
                        "His hammer waits on the moon, again. You know its rhythm now."),
                    new Line("Säalun again. Steel against hammer. Ënnuvaal has a favorite. I will not say. Sëiä.",
                        "The moon again. Steel against hammer. Time has a favorite. I will not say. So it is."),
                    new Line("Sharpen it, vëshaal. Säalun is close.",
                        "Sharpen it, traveler. The moon is close."),
                },
            } },
            { "NemMercBody", new Line[][] {
                new Line[] {
                    new Line("You keep cutting between tides. Ënnuvaal has lost track of which one is yours.",
                        "You keep cutting between tides. Time has lost track of which one is yours."),
                    new Line("Which tide is this? You do not know either. Sëiä.",
                        "Which tide is this? You do not know either. So it is."),
                    new Line("Another ëbbaal rises. You ride it like the last. Sëiä.",
                        "Another tide rises. You ride it like the last. So it is."),
                },
                new Line[] {
                    new Line("Another tide, another cut. Ënnuvaal bleeds a little each loop.",
                        "Another tide, another cut. Time bleeds a little each loop."),
                    new Line("The tides argue over you, vëshaal. Ënnuvaal will not settle it.",
                        "The tides argue over you, traveler. Time will not settle it."),
                    new Line("Säethïr. Your blade remembers both tides. Do you? Sëiä.",
                        "Again. Your blade remembers both tides. Do you? So it is."),
                },
                new Line[] {
                    new Line("Two ëbbaal, one edge. Ënnuvaal watches it closely.",
                        "Two tides, one edge. Time watches it closely."),
                    new Line("The deeper you wade, the less you remember the shore, vëshaal.",
                        "The deeper you wade, the less you remember the shore, traveler."),
                    new Line("Some tides should not meet. You are where they do. Sëiä.",
                        "Some tides should not meet. You are where they do. So it is."),
                },
                new Line[] {
                    new Line("Two tides meet on Säalun, säethïr. Still, neither should be there.",
                        "Two tides meet on the moon, again. Still, neither should be there."),
                    new Line("Säalun pulls every tide toward it. Even yours, vëshaal.",
                        "The moon pulls every tide toward it. Even yours, traveler."),
                    new Line("Cut cleanly on Säalun. Ënnuvaal is watching both of you. Sëiä.",
                        "Cut cleanly on the moon. Time is watching both of you. So it is."),
                },
            } },
            { "TreebotBody", new Line[][] {
                new Line[] {
                    new Line("The seasons turn, and you bloom, säethïr. Sëiä.",
                        "The seasons turn, and you bloom again. So it is."),
                    new Line("Another spring. Your petals remember the last Ïlun. Sëiä.",
                        "Another spring. Your petals remember the last winter. So it is."),
                    new Line("Säethïr. The planet plants you, and you grow back.",
                        "Again. The planet plants you, and you grow back."),
                },
                new Line[] {
                    new Line("Säethïr. You heal what you can and take what you must. Sëiä.",
                        "Again. You heal what you can and take what you must. So it is."),
                    new Line("Ënnuvaal prunes all things, little sprout. You grow back thicker.",
                        "Time prunes all things, little sprout. You grow back thicker."),
                    new Line("Your roots reach under the whole of Ūrthaal now. Sëiä.",
                        "Your roots reach under the whole of the planet now. So it is."),
                },
                new Line[] {
                    new Line("Even steel needs sunlight, vëshaal. Find some here.",
                        "Even steel needs sunlight, traveler. Find some here."),
                    new Line("Every loop you give a little more of yourself. Leave some for you. Sëiä.",
                        "Every loop you give a little more of yourself. Leave some for you. So it is."),
                    new Line("Ūrthaal leans on you more each loop. You do not bend.",
                        "The planet leans on you more each loop. You do not bend."),
                },
                new Line[] {
                    new Line("A lïessaë climbing toward Säalun, säethïr. You did not wilt last time.",
                        "A flower climbing toward the moon, again. You did not wilt last time."),
                    new Line("Nothing grows on Säalun. Except you, vëshaal. Sëiä.",
                        "Nothing grows on the moon. Except you, traveler. So it is."),
                    new Line("Säalun is cold. Ënnuvaal says bloom anyway.",
                        "The moon is cold. Time says bloom anyway."),
                },
            } },
            { "LoaderBody", new Line[][] {
                new Line[] {
                    new Line("Back, säethïr. A good grapple always swings back.",
                        "Back again. A good grapple always swings back."),
                    new Line("Swing out, swing back. Momentum, and Ënnuvaal. Sëiä.",
                        "Swing out, swing back. Momentum, and time. So it is."),
                    new Line("New loop, böraal. The site has not moved.",
                        "New loop, builder. The site has not moved."),
                },
                new Line[] {
                    new Line("Back to the site. The work is never finished, böraal.",
                        "Back to the site. The work is never finished, builder."),
                    new Line("Säethïr. Your gauntlets have moved mountains. Ūrthaal noticed. Sëiä.",
                        "Again. Your gauntlets have moved mountains. The planet noticed. So it is."),
                    new Line("Every loop, a new blueprint. Every loop, the same fists, böraal.",
                        "Every loop, a new blueprint. Every loop, the same fists, builder."),
                },
                new Line[] {
                    new Line("Ënnuvaal builds slowly. You build fast. One of you will win.",
                        "Time builds slowly. You build fast. One of you will win."),
                    new Line("The deeper the foundation, the higher the tower, böraal. Sëiä.",
                        "The deeper the foundation, the higher the tower, builder. So it is."),
                    new Line("Your hook never misses now. Ūrthaal has given up hiding ledges.",
                        "Your hook never misses now. The planet has given up hiding ledges."),
                },
                new Line[] {
                    new Line("Säalun was built, and never finished. Still, böraal.",
                        "The moon was built, and never finished. Still, builder."),
                    new Line("He builds with hatred on Säalun. You build with your hands. Sëiä.",
                        "He builds with hatred on the moon. You build with your hands. So it is."),
                    new Line("Säalun again. Swing high, böraal.",
                        "The moon again. Swing high, builder."),
                },
            } },
            { "MinerBody", new Line[][] {
                new Line[] {
                    new Line("Back to the surface, back to the dig. Ënnuvaal is the deepest mine. Sëiä.",
                        "Back to the surface, back to the dig. Time is the deepest mine. So it is."),
                    new Line("Back, säethïr, with an empty pack. Ënnuvaal spent your Ǽurëlith, vëshaal.",
                        "Back again with an empty pack. Time spent your gold, traveler."),
                    new Line("Shallow digging again, vëshaal. You know where the good veins are now.",
                        "Shallow digging again, traveler. You know where the good veins are now."),
                },
                new Line[] {
                    new Line("Deeper every loop. Careful. Some things dig back. Sëiä.",
                        "Deeper every loop. Careful. Some things dig back. So it is."),
                    new Line("Säethïr. Ūrthaal keeps its treasures shallow now. It fears your drill.",
                        "Again. The planet keeps its treasures shallow now. It fears your drill."),
                    new Line("Ǽurëlith sings when you are near. Do not let it fool you.",
                        "Gold sings when you are near. Do not let it fool you."),
                },
                new Line[] {
                    new Line("Ënnuvaal is buried here too, vëshaal. Do not dig it up. Sëiä.",
                        "Time is buried here too, traveler. Do not dig it up. So it is."),
                    new Line("Every tunnel you dig, Ūrthaal fills back in. Patient planet.",
                        "Every tunnel you dig, the planet fills back in. Patient planet."),
                    new Line("Deep enough to hear the planet's heart, vëshaal. Listen. Sëiä.",
                        "Deep enough to hear the planet's heart, traveler. Listen. So it is."),
                },
                new Line[] {
                    new Line("Säalun's depths, säethïr. Still more than ore down there.",
                        "The moon's depths, again. Still more than ore down there."),
                    new Line("He digs nothing on Säalun. He only buries. Sëiä.",
                        "He digs nothing on the moon. He only buries. So it is."),
                    new Line("Sharpen the drill, vëshaal. Säalun is hard stone.",
                        "Sharpen the drill, traveler. The moon is hard stone."),
                },
            } },
            { "CrocoBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr, väar. You run in circles and call it a cage, so it will feel familiar.",
                        "Again, brother. You run in circles and call it a cage, so it will feel familiar."),
                    new Line("Säethïr, väar. One day you will stop looking for the walls.",
                        "Again, brother. One day you will stop looking for the walls."),
                    new Line("A new loop is a new door, väar. You test it as if it were locked. Sëiä.",
                        "A new loop is a new door, brother. You test it as if it were locked. So it is."),
                },
                new Line[] {
                    new Line("Freedom is a wide room, väar. Some of us still sit in its corner. Sëiä.",
                        "Freedom is a wide room, brother. Some of us still sit in its corner. So it is."),
                    new Line("Ūrthaal is wide, väar. You still pace the same few steps. Sëiä.",
                        "The planet is wide, brother. You still pace the same few steps. So it is."),
                    new Line("A bird raised in a cage sings of the cage. Ënnuvaal hears your song, väar.",
                        "A bird raised in a cage sings of the cage. Time hears your song, brother."),
                },
                new Line[] {
                    new Line("Ënnuvaal unlocks every door. It cannot make you walk through. Säethïr, väar.",
                        "Time unlocks every door. It cannot make you walk through. Again, brother."),
                    new Line("You fight as if someone still holds the key, väar. No one does. Sëiä.",
                        "You fight as if someone still holds the key, brother. No one does. So it is."),
                    new Line("The hardest bars are the ones that keep you safe, väar.",
                        "The hardest bars are the ones that keep you safe, brother."),
                },
                new Line[] {
                    new Line("Säalun's king sits in a cage he calls a throne, säethïr. Do not envy him, väar.",
                        "The moon's king sits in a cage he calls a throne, again. Do not envy him, brother."),
                    new Line("He has been free for eons, väar. He has never once left. Sëiä.",
                        "He has been free for eons, brother. He has never once left. So it is."),
                    new Line("When you face him, väar, see what a cage becomes when no one leaves it.",
                        "When you face him, brother, see what a cage becomes when no one leaves it."),
                },
            } },
            { "ChirrBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr, little friend. The planet sings when you return. Sëiä.",
                        "Again, little friend. The planet sings when you return. So it is."),
                    new Line("More friends than last time. The planet is starting to trust you. Sëiä.",
                        "More friends than last time. The planet is starting to trust you. So it is."),
                    new Line("Ūrthaal's children remember you, ämïr. Some wave. Some hide.",
                        "The planet's children remember you, friend. Some wave. Some hide."),
                },
                new Line[] {
                    new Line("Säethïr, friend. The planet's children remember your kindness.",
                        "Again, friend. The planet's children remember your kindness."),
                    new Line("Säethïr, ämïr. With every friend you make, Ūrthaal grows softer. Sëiä.",
                        "Again, friend. With every friend you make, the planet grows softer. So it is."),
                    new Line("Not all creatures want to be befriended, ämïr. You try anyway. Good.",
                        "Not all creatures want to be befriended, friend. You try anyway. Good."),
                },
                new Line[] {
                    new Line("Ënnuvaal has few friends. You make it look easy.",
                        "Time has few friends. You make it look easy."),
                    new Line("Your friends follow you deeper each loop, ämïr. Few would. Sëiä.",
                        "Your friends follow you deeper each loop, friend. Few would. So it is."),
                    new Line("Deep here, even the planet's children are wary, ämïr. Be gentle.",
                        "Deep here, even the planet's children are wary, friend. Be gentle."),
                },
                new Line[] {
                    new Line("Säalun's children still will not be befriended, ämïr. Do not take it personally.",
                        "The moon's children still will not be befriended, friend. Do not take it personally."),
                    new Line("He has no friends on Säalun, ämïr. Only servants. Sëiä.",
                        "He has no friends on the moon, friend. Only servants. So it is."),
                    new Line("Bring your friends to Säalun, ämïr. He fears what he does not understand.",
                        "Bring your friends to the moon, friend. He fears what he does not understand."),
                },
            } },
            { "CaptainBody", new Line[][] {
                new Line[] {
                    new Line("A captain goes down with the ship. You keep coming back up. Sëiä.",
                        "A captain goes down with the ship. You keep coming back up. So it is."),
                    new Line("The ship is gone. The captain remains. Säethïr. Sëiä.",
                        "The ship is gone. The captain remains. Again. So it is."),
                    new Line("New loop, vöranth. Same orbit, same orders.",
                        "New loop, captain. Same orbit, same orders."),
                },
                new Line[] {
                    new Line("Another sortie, vöranth. The beacons fall where they always fall.",
                        "Another sortie, captain. The beacons fall where they always fall."),
                    new Line("Säethïr, vöranth. Orbit is patient. So are you. Sëiä.",
                        "Again, captain. Orbit is patient. So are you. So it is."),
                    new Line("A captain without a crew still gives orders. Ënnuvaal listens.",
                        "A captain without a crew still gives orders. Time listens."),
                },
                new Line[] {
                    new Line("The stars remember your ship, vöranth. So does Ënnuvaal.",
                        "The stars remember your ship, captain. So does time."),
                    new Line("Deeper, vöranth. The beacons take longer to fall this far down. Sëiä.",
                        "Deeper, captain. The beacons take longer to fall this far down. So it is."),
                    new Line("Every loop, your strikes land closer, vöranth. Ūrthaal flinches.",
                        "Every loop, your strikes land closer, captain. The planet flinches."),
                },
                new Line[] {
                    new Line("Säalun pulled your ship down, vöranth. You keep climbing to meet it.",
                        "The moon pulled your ship down, captain. You keep climbing to meet it."),
                    new Line("Säalun again. Call down everything, vöranth. Sëiä.",
                        "The moon again. Call down everything, captain. So it is."),
                    new Line("Your orders still do not reach Säalun, vöranth. You do.",
                        "Your orders still do not reach the moon, captain. You do."),
                },
            } },
            { "Executioner2Body", new Line[][] {
                new Line[] {
                    new Line("Säethïr, and hungrier. Ënnuvaal counts your kills too. Sëiä.",
                        "Again, and hungrier. Time counts your kills too. So it is."),
                    new Line("Säethïr. The creatures flee before you arrive.",
                        "Again. The creatures flee before you arrive."),
                    new Line("New loop, empty charges. Your weapon is already hungry, vëshaal.",
                        "New loop, empty charges. Your weapon is already hungry, traveler."),
                },
                new Line[] {
                    new Line("Your weapon remembers every soul. Ënnuvaal remembers the rest. Sëiä.",
                        "Your weapon remembers every soul. Time remembers the rest. So it is."),
                    new Line("Ënnuvaal keeps no count of the dead. You do.",
                        "Time keeps no count of the dead. You do."),
                    new Line("Each loop, Ūrthaal sends fewer to meet you. They learn.",
                        "Each loop, the planet sends fewer to meet you. They learn."),
                },
                new Line[] {
                    new Line("Säethïr. Your weapon grows heavier, but you carry it lighter. Sëiä.",
                        "Again. Your weapon grows heavier, but you carry it lighter. So it is."),
                    new Line("The deeper you go, the louder your weapon hums, vëshaal.",
                        "The deeper you go, the louder your weapon hums, traveler."),
                    new Line("Ūrthaal goes quiet when you pass, säethïr. Your weapon still prefers it loud.",
                        "The planet goes quiet when you pass, again. Your weapon still prefers it loud."),
                },
                new Line[] {
                    new Line("Säalun's guardians return each loop. Your weapon is glad. Sëiä.",
                        "The moon's guardians return each loop. Your weapon is glad. So it is."),
                    new Line("He sentences many on Säalun, vëshaal. Today, you sentence him.",
                        "He sentences many on the moon, traveler. Today, you sentence him."),
                    new Line("Säalun again. Feed it well, vëshaal.",
                        "The moon again. Feed it well, traveler."),
                },
            } },
            { "RocketSurvivorBody", new Line[][] {
                new Line[] {
                    new Line("Boom. Säethïr. Ënnuvaal is getting used to you. Barely. Sëiä.",
                        "Boom. Again. Time is getting used to you. Barely. So it is."),
                    new Line("Back, säethïr. My ears never recovered from last time.",
                        "Back again. My ears never recovered from last time."),
                    new Line("New loop, full payload. My shelves are already shaking. Sëiä.",
                        "New loop, full payload. My shelves are already shaking. So it is."),
                },
                new Line[] {
                    new Line("Another loop, another crater. The planet is running out of ground. Sëiä.",
                        "Another loop, another crater. The planet is running out of ground. So it is."),
                    new Line("Ënnuvaal covers its ears when you visit.",
                        "Time covers its ears when you visit."),
                    new Line("Säethïr. Ūrthaal has more craters than stories now. Sëiä.",
                        "Again. The planet has more craters than stories now. So it is."),
                },
                new Line[] {
                    new Line("One more boom. Then another. Then Ënnuvaal stops counting.",
                        "One more boom. Then another. Then time stops counting."),
                    new Line("Deeper, and louder. The planet's heart skips when you fire, vëshaal.",
                        "Deeper, and louder. The planet's heart skips when you fire, traveler."),
                    new Line("You do not knock, vëshaal. You arrive. Sëiä.",
                        "You do not knock, traveler. You arrive. So it is."),
                },
                new Line[] {
                    new Line("Säalun again. Bring the big one, vëshaal. Sëiä.",
                        "The moon again. Bring the big one, traveler. So it is."),
                    new Line("He was not impressed last loop, vëshaal. Try louder.",
                        "He was not impressed last loop, traveler. Try louder."),
                    new Line("Säalun has walls. You have rockets. Ënnuvaal knows how this ends.",
                        "The moon has walls. You have rockets. Time knows how this ends."),
                },
            } },
            { "HereticBody", new Line[][] {
                new Line[] {
                    new Line("Kur-skan, säethïr. Heresy loops too. Sëiä.",
                        "Kur-skan, again. Heresy loops too. So it is."),
                    new Line("Visions, hooks, strides, essence. Säethïr, Kur-skan. Sëiä.",
                        "Visions, hooks, strides, essence. Again, Kur-skan. So it is."),
                    new Line("Ūrthaal still does not know what to make of you, Kur-skan.",
                        "The planet still does not know what to make of you, Kur-skan."),
                },
                new Line[] {
                    new Line("Kur-skan. Säalun's pieces fit you better each loop. Sëiä.",
                        "Kur-skan. The moon's pieces fit you better each loop. So it is."),
                    new Line("Every heresy began as a question, Kur-skan. Ënnuvaal still asks yours.",
                        "Every heresy began as a question, Kur-skan. Time still asks yours."),
                    new Line("Säethïr. He calls you a thief. I call you a collector.",
                        "Again. He calls you a thief. I call you a collector."),
                },
                new Line[] {
                    new Line("Deeper, Kur-skan. Your heresies hum like they know the way. Sëiä.",
                        "Deeper, Kur-skan. Your heresies hum like they know the way. So it is."),
                    new Line("Four stolen things, one stubborn will. Ënnuvaal respects the will.",
                        "Four stolen things, one stubborn will. Time respects the will."),
                    new Line("You fly where no feathered thing should, Kur-skan. Ënnuvaal watches you climb.",
                        "You fly where no feathered thing should, Kur-skan. Time watches you climb."),
                },
                new Line[] {
                    new Line("Säalun still wants its pieces back. You keep flying away with them.",
                        "The moon still wants its pieces back. You keep flying away with them."),
                    new Line("Back to Säalun, Kur-skan. He has not forgiven you. Sëiä.",
                        "Back to the moon, Kur-skan. He has not forgiven you. So it is."),
                    new Line("Show him his heresies, Kur-skan. Let Säalun see what they became.",
                        "Show him his heresies, Kur-skan. Let the moon see what they became."),
                },
            } },
            { "RailgunnerBody", new Line[][] {
                new Line[] {
                    new Line("You aimed past Säalun and hit the beginning, säethïr. Ënnuvaal is impressed.",
                        "You aimed past the moon and hit the beginning again. Time is impressed."),
                    new Line("Your scope found the start, säethïr. Fire, vëshaal. Sëiä.",
                        "Your scope found the start again. Fire, traveler. So it is."),
                    new Line("New loop. Zero your vëstraal, vëshaal.",
                        "New loop. Zero your scope, traveler."),
                },
                new Line[] {
                    new Line("You never miss. Ënnuvaal misses you, a little.",
                        "You never miss. Time misses you, a little."),
                    new Line("Säethïr. Ūrthaal has nowhere left to hide from your vëstraal.",
                        "Again. The planet has nowhere left to hide from your scope."),
                    new Line("Ënnuvaal moves slowly enough for you to hit it. Do not try. Sëiä.",
                        "Time moves slowly enough for you to hit it. Do not try. So it is."),
                },
                new Line[] {
                    new Line("You see so far ahead, vëshaal. You never look back.",
                        "You see so far ahead, traveler. You never look back."),
                    new Line("Deeper, and still every shot lands. The creatures have stopped peeking. Sëiä.",
                        "Deeper, and still every shot lands. The creatures have stopped peeking. So it is."),
                    new Line("Through your vëstraal, Ūrthaal looks small. It is not, vëshaal.",
                        "Through your scope, the planet looks small. It is not, traveler."),
                },
                new Line[] {
                    new Line("Säalun is far, säethïr. Still not too far for you.",
                        "The moon is far, again. Still not too far for you."),
                    new Line("He is a large target, vëshaal. Do not let that make you careless. Sëiä.",
                        "He is a large target, traveler. Do not let that make you careless. So it is."),
                    new Line("Line up Säalun in your vëstraal. Breathe out. Sëiä.",
                        "Line up the moon in your scope. Breathe out. So it is."),
                },
            } },
            { "VoidSurvivorBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr. Nūllaveth wanted you back. You came here instead. Sëiä.",
                        "Again. The Void wanted you back. You came here instead. So it is."),
                    new Line("Every loop, Nūllaveth pulls harder. Every loop, you stay. Sëiä.",
                        "Every loop, The Void pulls harder. Every loop, you stay. So it is."),
                    new Line("New loop. Nūllaveth still whispers. You still choose.",
                        "New loop. The Void still whispers. You still choose."),
                },
                new Line[] {
                    new Line("Säethïr. Half of you wants Nūllaveth. The other half came to me.",
                        "Again. Half of you wants The Void. The other half came to me."),
                    new Line("Nūllaveth sings to you each loop. Each loop, you hum a different tune. Sëiä.",
                        "The Void sings to you each loop. Each loop, you hum a different tune. So it is."),
                    new Line("Säethïr. You are more yourself than the last time. Good.",
                        "Again. You are more yourself than the last time. Good."),
                },
                new Line[] {
                    new Line("Ënnuvaal and Nūllaveth both want you. Choose neither.",
                        "Time and The Void both want you. Choose neither."),
                    new Line("Deeper, and Nūllaveth reaches for you, vëshaal. Do not reach back. Sëiä.",
                        "Deeper, and The Void reaches for you, traveler. Do not reach back. So it is."),
                    new Line("You were a soldier before Nūllaveth. Remember that, vëshaal.",
                        "You were a soldier before The Void. Remember that, traveler."),
                },
                new Line[] {
                    new Line("Säalun sits close to Nūllaveth, säethïr. You will feel it again.",
                        "The moon sits close to The Void, again. You will feel it again."),
                    new Line("He fears Nūllaveth, vëshaal. He does not know what you are. Sëiä.",
                        "He fears The Void, traveler. He does not know what you are. So it is."),
                    new Line("Säalun again. Hold on to yourself there.",
                        "The moon again. Hold on to yourself there."),
                },
            } },
            { "SeekerBody", new Line[][] {
                new Line[] {
                    new Line("Seeker, säethïr. The answer was a circle all along. Sëiä.",
                        "Seeker, again. The answer was a circle all along. So it is."),
                    new Line("Säethïr, seeker. Each turn, you ask better questions. Sëiä.",
                        "Again, seeker. Each turn, you ask better questions. So it is."),
                    new Line("Säethïr, ësyrën. The question changes. The seeker does not. Sëiä.",
                        "Again, seeker. The question changes. The seeker does not. So it is."),
                },
                new Line[] {
                    new Line("The circle turns, ësyrën, and you sit at its center. Calm. Good.",
                        "The circle turns, seeker, and you sit at its center. Calm. Good."),
                    new Line("Ënnuvaal answers in circles. You have learned to listen.",
                        "Time answers in circles. You have learned to listen."),
                    new Line("Your chakras open faster each loop, ësyrën. Sëiä.",
                        "Your chakras open faster each loop, seeker. So it is."),
                },
                new Line[] {
                    new Line("Your Dhäl narrows each loop, ësyrën. That is not a bad thing.",
                        "Your path narrows each loop, seeker. That is not a bad thing."),
                    new Line("Deep enough to hear your own breath, ësyrën. Keep it steady. Sëiä.",
                        "Deep enough to hear your own breath, seeker. Keep it steady. So it is."),
                    new Line("Some answers are only found by walking past them, ësyrën.",
                        "Some answers are only found by walking past them, seeker."),
                },
                new Line[] {
                    new Line("What you seek waits above, säethïr. It has not moved, ësyrën.",
                        "What you seek waits above, again. It has not moved, seeker."),
                    new Line("He never asked a question in his life, ësyrën. Ask him one. Sëiä.",
                        "He never asked a question in his life, seeker. Ask him one. So it is."),
                    new Line("Säalun again. Seek calmly, ësyrën.",
                        "The moon again. Seek calmly, seeker."),
                },
            } },
            { "FalseSonBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr, son. Khöraan remembers every Dhäl you walk. Sëiä.",
                        "Again, son. Stone remembers every path you walk. So it is."),
                    new Line("Säethïr. Ǽurëlith gave you life once. It keeps giving. Sëiä.",
                        "Again. Gold gave you life once. It keeps giving. So it is."),
                    new Line("New loop, son. Same khöraan, heavier heart.",
                        "New loop, son. Same stone, heavier heart."),
                },
                new Line[] {
                    new Line("Another loop, another scar burned into Ūrthaal. It has stopped counting.",
                        "Another loop, another scar burned into the planet. It has stopped counting."),
                    new Line("Säethïr, son. Khöraan and Ǽurëlith are still learning to share you. Sëiä.",
                        "Again, son. Stone and gold are still learning to share you. So it is."),
                    new Line("Ënnuvaal has watched many sons. Few walked this far from home.",
                        "Time has watched many sons. Few walked this far from home."),
                },
                new Line[] {
                    new Line("Your light burns, son. Ǽurëlith never meant it only to destroy.",
                        "Your light burns, son. Gold never meant it only to destroy."),
                    new Line("Deeper, son. The devoted who carved you would be proud. Or afraid. Sëiä.",
                        "Deeper, son. The devoted who carved you would be proud. Or afraid. So it is."),
                    new Line("Stone does not tire, son. But it remembers. Sëiä.",
                        "Stone does not tire, son. But it remembers. So it is."),
                },
                new Line[] {
                    new Line("The one whose rage you carry waits on Säalun, säethïr. Give it back again.",
                        "The one whose rage you carry waits on the moon, again. Give it back again."),
                    new Line("He gave you rage, son. Show him what you made of it. Sëiä.",
                        "He gave you rage, son. Show him what you made of it. So it is."),
                    new Line("Säalun again, son. He is still angry. You do not have to be.",
                        "The moon again, son. He is still angry. You do not have to be."),
                },
            } },
            { "ChefBody", new Line[][] {
                new Line[] {
                    new Line("Another course. Ënnuvaal always has room for seconds. Sëiä.",
                        "Another course. Time always has room for seconds. So it is."),
                    new Line("The menu changes. The chef does not. Sëiä.",
                        "The menu changes. The chef does not. So it is."),
                    new Line("The kitchen reopens, brävel. Ëarvun, as always.",
                        "The kitchen reopens, cook. Early, as always."),
                },
                new Line[] {
                    new Line("Säethïr. Keep the stove warm, cook. Ënnuvaal is hungry.",
                        "Again. Keep the stove warm, cook. Time is hungry."),
                    new Line("Säethïr, brävel. The same recipes, fresher hands. Sëiä.",
                        "Again, cook. The same recipes, fresher hands. So it is."),
                    new Line("Ënnuvaal tastes everything eventually. Make yours worth it.",
                        "Time tastes everything eventually. Make yours worth it."),
                },
                new Line[] {
                    new Line("Ūrthaal is a kitchen, brävel. You are a very busy cook.",
                        "The planet is a kitchen, cook. You are a very busy cook."),
                    new Line("Deeper, and the ingredients grow stranger, brävel. Season boldly. Sëiä.",
                        "Deeper, and the ingredients grow stranger, cook. Season boldly. So it is."),
                    new Line("Slow cooking, brävel. Ënnuvaal's favorite kind.",
                        "Slow cooking, cook. Time's favorite kind."),
                },
                new Line[] {
                    new Line("Säalun again, brävel. He still has not eaten.",
                        "The moon again, cook. He still has not eaten."),
                    new Line("Cook for him, brävel. Anger is only hunger with a hammer. Sëiä.",
                        "Cook for him, cook. Anger is only hunger with a hammer. So it is."),
                    new Line("Last course of the loop, brävel. Make it hot.",
                        "Last course of the loop, cook. Make it hot."),
                },
            } },
            { "DroneTechBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr, operator. Your flock grows with every turn. Sëiä.",
                        "Again, operator. Your flock grows with every turn. So it is."),
                    new Line("Your drones know the route now. So do you. Sëiä.",
                        "Your drones know the route now. So do you. So it is."),
                    new Line("Säethïr. Even machines tire of circles. Not yours.",
                        "Again. Even machines tire of circles. Not yours."),
                },
                new Line[] {
                    new Line("Säethïr. Your fïlliän sing in harmony now. Sëiä.",
                        "Again. Your flock sings in harmony now. So it is."),
                    new Line("Ënnuvaal commands nothing, operator. You command everything.",
                        "Time commands nothing, operator. You command everything."),
                    new Line("The Rüstaal whisper about you. They are not sure what to think.",
                        "The metal ones whisper about you. They are not sure what to think."),
                },
                new Line[] {
                    new Line("Deeper, and your fïlliän fly without being told. Sëiä.",
                        "Deeper, and your flock flies without being told. So it is."),
                    new Line("The Rüstaal were made to obey. Yours chose to. There is a difference.",
                        "The metal ones were made to obey. Yours chose to. There is a difference."),
                    new Line("Ūrthaal's sky is crowded with your fïlliän, operator.",
                        "The planet's sky is crowded with your flock, operator."),
                },
                new Line[] {
                    new Line("Säalun has machines of its own, säethïr. They still will not answer to you.",
                        "The moon has machines of its own, again. They still will not answer to you."),
                    new Line("Take your fïlliän to Säalun. Show him what loyalty looks like. Sëiä.",
                        "Take your flock to the moon. Show him what loyalty looks like. So it is."),
                    new Line("Säalun again, operator. Keep your flock close.",
                        "The moon again, operator. Keep your flock close."),
                },
            } },
            { "DrifterBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr, drifter. You carry the past in your bag. Ënnuvaal carries the rest. Sëiä.",
                        "Again, drifter. You carry the past in your bag. Time carries the rest. So it is."),
                    new Line("More scraps, more stories. Your bag never empties. Sëiä.",
                        "More scraps, more stories. Your bag never empties. So it is."),
                    new Line("Säethïr, drifter. Some things are worth carrying twice.",
                        "Again, drifter. Some things are worth carrying twice."),
                },
                new Line[] {
                    new Line("Säethïr. Your bag holds more loops than Ënnuvaal does. Sëiä.",
                        "Again. Your bag holds more loops than time does. So it is."),
                    new Line("Everything you carry was once thrown away, drifter. Even Ënnuvaal.",
                        "Everything you carry was once thrown away, drifter. Even time."),
                    new Line("Some scraps are memories. Keep those, vëshaal.",
                        "Some scraps are memories. Keep those, traveler."),
                },
                new Line[] {
                    new Line("Deeper, and the scraps grow stranger, drifter. Keep the strange ones. Sëiä.",
                        "Deeper, and the scraps grow stranger, drifter. Keep the strange ones. So it is."),
                    new Line("You drift, but you never get lost. Ënnuvaal is jealous.",
                        "You drift, but you never get lost. Time is jealous."),
                    new Line("A full bag is heavy, drifter. An empty one is heavier. Sëiä.",
                        "A full bag is heavy, drifter. An empty one is heavier. So it is."),
                },
                new Line[] {
                    new Line("Säalun still holds the best scraps, säethïr. And the same old guard.",
                        "The moon still holds the best scraps, again. And the same old guard."),
                    new Line("He throws nothing away on Säalun, drifter. He only hoards. Sëiä.",
                        "He throws nothing away on the moon, drifter. He only hoards. So it is."),
                    new Line("Säalun again. Leave room in your bag, drifter.",
                        "The moon again. Leave room in your bag, drifter."),
                },
            } },
            { "Enforcer2Body", new Line[][] {
                new Line[] {
                    new Line("Back, säethïr, shield raised. Ënnuvaal has not broken through yet. Sëiä.",
                        "Back again, shield raised. Time has not broken through yet. So it is."),
                    new Line("Shield up, säethïr. Some habits never break. Good. Sëiä.",
                        "Shield up, again. Some habits never break. Good. So it is."),
                    new Line("New loop, same ärvaal. Still standing, vëshaal.",
                        "New loop, same shield. Still standing, traveler."),
                },
                new Line[] {
                    new Line("Säethïr. The planet hits harder. You hold harder.",
                        "Again. The planet hits harder. You hold harder."),
                    new Line("Säethïr. Your ärvaal has more stories than scratches. Sëiä.",
                        "Again. Your shield has more stories than scratches. So it is."),
                    new Line("Ënnuvaal strikes softly, but often. Hold, vëshaal.",
                        "Time strikes softly, but often. Hold, traveler."),
                },
                new Line[] {
                    new Line("No wall lasts forever. Yours is trying. Good, vëshaal.",
                        "No wall lasts forever. Yours is trying. Good, traveler."),
                    new Line("Deeper, and your ärvaal does not waver. Ūrthaal tries anyway. Sëiä.",
                        "Deeper, and your shield does not waver. The planet tries anyway. So it is."),
                    new Line("A shield is a promise, vëshaal. Keep it.",
                        "A shield is a promise, traveler. Keep it."),
                },
                new Line[] {
                    new Line("Säalun tests every wall, säethïr. Yours held last time.",
                        "The moon tests every wall, again. Yours held last time."),
                    new Line("His hammer against your ärvaal. Ënnuvaal wants to see it again. Sëiä.",
                        "His hammer against your shield. Time wants to see it again. So it is."),
                    new Line("Säalun again. Hold, vëshaal.",
                        "The moon again. Hold, traveler."),
                },
            } },
            { "AcolyteBody", new Line[][] {
                new Line[] {
                    new Line("Säethïr, faithful one. Devotion circles, like Ënnuvaal. Sëiä.",
                        "Again, faithful one. Devotion circles, like time. So it is."),
                    new Line("Your devotion did not waver last loop. Will it now? Sëiä.",
                        "Your devotion did not waver last loop. Will it now? So it is."),
                    new Line("Säethïr, faithful one. Prayers echo here.",
                        "Again, faithful one. Prayers echo here."),
                },
                new Line[] {
                    new Line("Säethïr. Your faith grows quieter, and stronger. Sëiä.",
                        "Again. Your faith grows quieter, and stronger. So it is."),
                    new Line("Ënnuvaal does not answer prayers. It listens to them, faithful one.",
                        "Time does not answer prayers. It listens to them, faithful one."),
                    new Line("Every loop is a pilgrimage, faithful one. You walk it well. Sëiä.",
                        "Every loop is a pilgrimage, faithful one. You walk it well. So it is."),
                },
                new Line[] {
                    new Line("Deeper, and your faith does not dim. Ūrthaal notices. Sëiä.",
                        "Deeper, and your faith does not dim. The planet notices. So it is."),
                    new Line("Doubt is a long Dhäl, faithful one. You walk it without stopping.",
                        "Doubt is a long road, faithful one. You walk it without stopping."),
                    new Line("Ënnuvaal tests devotion by repeating itself. You pass. Sëiä.",
                        "Time tests devotion by repeating itself. You pass. So it is."),
                },
                new Line[] {
                    new Line("Säalun's gods still wait, säethïr. Still, do not pray to them.",
                        "The moon's gods still wait, again. Still, do not pray to them."),
                    new Line("He demands worship on Säalun, faithful one. Give him none. Sëiä.",
                        "He demands worship on the moon, faithful one. Give him none. So it is."),
                    new Line("Säalun again. Keep your faith close, faithful one.",
                        "The moon again. Keep your faith close, faithful one."),
                },
            } },
        };

        // A few lines on the loop and the road into it.
        internal static readonly Line[] TalkStage1 = new Line[] {
            new Line("Vëshaal. So early. The road has barely begun.", "Traveler. So early. The road has barely begun."),
            new Line("First steps. Ënnuvaal is patient with the young.", "First steps. Time is patient with the young."),
        };
        /// <summary>
        /// Two entries: once either has been picked, Pick returns the other on every later call.
        /// TalkStage1 above and TalkStage45 below also hold two entries each. Each array alternates
        /// on its own, since lastPicked is keyed by array. None of the three is essential.
        /// </summary>
        internal static readonly Line[] TalkStage23 = new Line[] {
            new Line("Deeper now. The planet notices you, vëshaal.", "Deeper now. The planet notices you, traveler."),
            new Line("Halfway to somewhere. Ënnuvaal does not say where.", "Halfway to somewhere. Time does not say where."),
        };
        /// <summary>
        /// 'Säalun' and 'The moon' are not in the void or pearl pattern, so these lines get no
        /// colored spans. Untranslated, Plain finds no match and calls Waver once on the whole
        /// text, so the offset pattern runs unbroken from the first letter to the last.
        /// </summary>
        internal static readonly Line[] TalkStage45 = new Line[] {
            new Line("Säalun is close. He feels you coming. Sëiä.", "The moon is close. He feels you coming. So it is."),
            new Line("Few walk this far, vëshaal. Fewer walk back.", "Few walk this far, traveler. Fewer walk back."),
        };
        /// <summary>
        /// Three entries, not essential. Example: with previous index 2 and a draw of 2, Pick adds
        /// 1 or 2 and wraps, giving 0 or 1, so the line just spoken is never repeated back to back.
        /// </summary>
        internal static readonly Line[] TalkLoop = new Line[] {
            new Line("Säethïr. The river reached the sea, and came back as rain. Sëiä.",
                "Again. The river reached the sea, and came back as rain. So it is."),
            new Line("Round again, vëshaal. Ënnuvaal smiles at those who circle.",
                "Round again, traveler. Time smiles at those who circle."),
            new Line("You flow like water, vëshaal. I told you. Rivers return.",
                "You flow like water, traveler. I told you. Rivers return."),
        };

        /// <summary>
        /// An array of LoreLine, not Line, so Say and Pick, which take Line[], cannot use it
        /// directly, and Essential never matches it. There are seventeen entries. The first ten
        /// pass null as the second argument; the rest pass 'DLC1' four times, then 'DLC2', 'DLC3'
        /// and 'DLC4'. The third argument is true only for the tenth entry. Several strings contain
        /// 'Nūllaveth' or 'the void'/'The void', and both strings of one entry end in a lower-case
        /// 'pearl', which Plain would color yellow.
        /// </summary>
        internal static readonly LoreLine[] Lore = new LoreLine[] {
            new LoreLine(new Line("The Bulwark of the Weak shielded every frail thing. Ënnuvaal still mourns him. Sëiä.",
                "The Bulwark of the Weak shielded every frail thing. Time still mourns him. So it is."), null, false),
            new LoreLine(new Line("One väarun trusted the teleporter. The other turned it off. Sëiä.",
                "One brother trusted the teleporter. The other turned it off. So it is."), null, false),
            new LoreLine(new Line("The King of Nothing rules Säalun's glass and dust. Eons alone sharpen a grudge, vëshaal.",
                "The King of Nothing rules the moon's glass and dust. Eons alone sharpen a grudge, traveler."), null, false),
            new LoreLine(new Line("She was given too much soul. Her makers feared her, and sealed her in Ǽurëlith. Sëiä.",
                "She was given too much soul. Her makers feared her, and sealed her in gold. So it is."), null, false),
            new LoreLine(new Line("Nūllaveth does not conquer. It waits, and it swallows.",
                "The void does not conquer. It waits, and it swallows."), null, false),
            new LoreLine(new Line("Wash a curse, keep a pearl. Lïessaë favors the patient.",
                "Wash a curse, keep a pearl. Fortune favors the patient."), null, false),
            new LoreLine(new Line("The planet wears the scars of every ship that fell. Yours is not the first, vëshaal.",
                "The planet wears the scars of every ship that fell. Yours is not the first, traveler."), null, false),
            new LoreLine(new Line("Two väarun shaped this world with their hands. Every creature you kill, one of them loved. Sëiä.",
                "Two brothers shaped this world with their hands. Every creature you kill, one of them loved. So it is."), null, false),
            new LoreLine(new Line("They called their teleporters gates. Only one gate ever reached Säalun.",
                "They called their teleporters gates. Only one gate ever reached the moon."), null, false),
            new LoreLine(new Line("The High Court raised the brightest minds among the stars. One wandered here. Ënnuvaal kept her a while. Sëiä.",
                "The High Court raised the brightest minds among the stars. One wandered here. Time kept her a while. So it is."), null, true),
            new LoreLine(new Line("Nūllaveth plants its seeds in your world. They sprout, vëshaal, and they pull.",
                "The void plants its seeds in your world. They sprout, traveler, and they pull."), "DLC1", false),
            new LoreLine(new Line("Beneath the cells, a locus. Beneath the locus, something vast that waits. Sëiä.",
                "Beneath the cells, a locus. Beneath the locus, something vast that waits. So it is."), "DLC1", false),
            new LoreLine(new Line("What Nūllaveth touches, it does not destroy. It keeps. Ask what it kept from your crew.",
                "What the void touches, it does not destroy. It keeps. Ask what it kept from your crew."), "DLC1", false),
            new LoreLine(new Line("Its little riders cling to the living and steer them. Nūllaveth wastes nothing. Sëiä.",
                "Its little riders cling to the living and steer them. The void wastes nothing. So it is."), "DLC1", false),
            new LoreLine(new Line("The Lëmuraa carved a son from khöraan. Ǽurëlith gave him life. Säalun gave him rage. Sëiä.",
                "The lizards carved a son from stone. Gold gave him life. The moon gave him rage. So it is."), "DLC2", false),
            new LoreLine(new Line("The Rüstaal were chained once. Some seek a place beside you. Others obey a colder heart, vëshaal.",
                "The metal ones were chained once. Some seek a place beside you. Others obey a colder heart, traveler."), "DLC3", false),
            new LoreLine(new Line("She who weighs life against Ënnuvaal was silenced in his paradise. Silence does not last. Sëiä.",
                "She who weighs life against time was silenced in his paradise. Silence does not last. So it is."), "DLC4", false),
        };

        // Newt hints at purifying when someone carries void items.
        internal static readonly Line[] PurifyHint = new Line[] {
            new Line("Some of you carry {v}nūllkaë{/v}. Ënnuvaal can loosen its grip.",
                "Some of you carry void-touched things. Time can loosen their grip."),
            new Line("{v}Nūllkaë{/v} in your pack, vëshaal. Pearls remember the shore.",
                "Void-touched things in your pack, traveler. Pearls remember the shore."),
            new Line("What the void took, Ënnuvaal can return. Bring me your {v}nūllkaë{/v}. Sëiä.",
                "What the void took, time can return. Bring me your void-touched things. So it is."),
        };
        /// <summary>
        /// Shares the Line objects at PurifyHint[1] and [2] rather than copying them, and reads
        /// them while the class initializes. This field must therefore stay below PurifyHint:
        /// placed above it, PurifyHint would still be null and the type initializer would throw.
        /// Both arrays are in Essential but hold separate lastPicked slots, so a pick from one does
        /// not steer the other. The {v} markers take VoidColor's span path, while 'void-touched' is
        /// caught by Plain and shown as 'Void-touched'.
        /// </summary>
        internal static readonly Line[] PurifyHintSolo = new Line[] {
            new Line("You carry {v}nūllkaë{/v}. Ënnuvaal can loosen its grip.",
                "You carry void-touched things. Time can loosen their grip."),
            PurifyHint[1], PurifyHint[2],
        };

        // Newt hints at the rock when no one in the roster carries it.
        internal static readonly Line[] RockHintLines = new Line[] {
            new Line("Where the moment lies broken, the ground remembers a stone. Ënnuvaal buried it there. Sëiä.",
                "Where the moment lies broken, the ground remembers a stone. Time buried it there. So it is."),
            new Line("Before a moment is whole, it is fractured. Something waits in the cracks, vëshaal.",
                "Before a moment is whole, it is fractured. Something waits in the cracks, traveler."),
            new Line("Near the stone that ends all things, the earth keeps a smaller one. Dig, vëshaal. Sëiä.",
                "Near the stone that ends all things, the earth keeps a smaller one. Dig, traveler. So it is."),
        };
        /// <summary>
        /// Two entries in Essential, so they are spoken even with Chatter off. RockHintLines just
        /// above has three entries and is not in Essential, so with Chatter off it speaks only to a
        /// targeted user. No rock word is in Plain's pattern, so 'khöraan' and 'stone' are left
        /// uncolored.
        /// </summary>
        internal static readonly Line[] RockCarried = new Line[] {
            new Line("One of you carries khöraan from the broken moment. I can wake what sleeps in it. Sëiä.",
                "One of you carries stone from the broken moment. I can wake what sleeps in it. So it is."),
            new Line("That stone among you, vëshaal. Ënnuvaal knows what it holds. Bring it to me.",
                "That stone among you, traveler. Time knows what it holds. Bring it to me."),
        };
        /// <summary>
        /// A separate two-entry array that shares no Line objects with RockCarried. Its own
        /// lastPicked slot means each of the two alternates independently. It is also listed in
        /// Essential.
        /// </summary>
        internal static readonly Line[] RockCarriedSolo = new Line[] {
            new Line("You carry khöraan from the broken moment. I can wake what sleeps in it. Sëiä.",
                "You carry stone from the broken moment. I can wake what sleeps in it. So it is."),
            new Line("That stone you carry, vëshaal. Ënnuvaal knows what it holds. Bring it to me.",
                "That stone you carry, traveler. Time knows what it holds. Bring it to me."),
        };

        /// <summary>
        /// Four entries. With previous index 3, a draw of 3 moves by 1, 2 or 3 to index 0, 1 or 2.
        /// Each other line is therefore picked with probability 1/4 + 1/4 × 1/3 = 1/3. Not
        /// essential.
        /// </summary>
        internal static readonly Line[] MenuOpen = new Line[] {
            new Line("Look, vëshaal. Ënnuvaal does not haggle.", "Look, traveler. Time does not haggle."),
            new Line("Choose slowly. My shelves are patient. Sëiä.", "Choose slowly. My shelves are patient. So it is."),
            new Line("Mmh. Let us see what you carry, vëshaal.", "Mmh. Let us see what you carry, traveler."),
            new Line("Everything here has waited for someone. Perhaps you. Sëiä.", "Everything here has waited for someone. Perhaps you. So it is."),
        };

        /// <summary>
        /// Essential, three entries. No string matches voidWord, so the message carries only the
        /// outer color and italics, plus letter offsets when untranslated.
        /// </summary>
        internal static readonly Line[] RefineLines = new Line[] {
            new Line("Three become one. Lïessaë shines. Sëiä.", "Three become one. Fortune shines. So it is."),
            new Line("Patience, pressed into light. Kaë.", "Patience, pressed into light. Given."),
            new Line("Ënnuvaal polishes what you bring.", "Time polishes what you bring."),
        };
        /// <summary>
        /// Essential like RefineLines. Under Waver the letters of 'He will know it.' get +0.06,
        /// -0.04, none, +0.06 and so on. The count carries straight across the spaces and the
        /// closing period, since only letters advance it.
        /// </summary>
        internal static readonly Line[] RockLines = new Line[] {
            new Line("Khärroth kaë. Lïessaë ūm. Sëiä.", "Stone given. Bloom taken. So it is."),
            new Line("Heavy khärroth. Light lïessaë. Both burdens.", "Heavy stone. Light bloom. Both are burdens."),
            new Line("He will know it. Sëiä.", "He will know it. So it is."),
        };

        /// <summary>
        /// Four entries outside Essential, none with a pearl or void word. The punctuation in
        /// 'Frozen. Waiting.' is copied through Waver unchanged and does not shift the three-step
        /// offset pattern.
        /// </summary>
        internal static readonly Line[] Artificer = new Line[] {
            new Line("Lïraëth. Ënnuvaal lets go.", "Freed. Time lets go."),
            new Line("Frozen. Waiting. Ënnuvaal sees no difference.", "Frozen, or waiting. Time sees no difference."),
            new Line("Ïlun forgets. She won't.", "The cold forgets. She won't."),
            new Line("Still burning. Go, lïraëth.", "Still burning. Go, freed one."),
        };

        /// <summary>
        /// Three entries, not essential. Without '{v}' markers, VoidColor finds nothing to split
        /// and hands each whole string to Plain in one piece.
        /// </summary>
        internal static readonly Line[] CauldronWhite = new Line[] {
            new Line("Three mïnthar. One grävaal. Sëiä.", "Three small things. One greater thing. So it is."),
            new Line("Melt, säethïr. Become more.", "Melt it again. Become something more."),
            new Line("Little things, kaë. Better thing, ūm.", "Little things given. A better thing taken."),
        };
        /// <summary>
        /// Three entries, none matching voidWord. Untranslated, each line returns from Plain with
        /// only Waver's tags added. Translated, it returns with no tags beyond the outer ones Send
        /// adds.
        /// </summary>
        internal static readonly Line[] CauldronGreen = new Line[] {
            new Line("Five kaë. One ūm. Ënnuvaal approves.", "Five given. One taken. Time approves."),
            new Line("Much sacrificed. Grävaal earned. Sëiä.", "Much sacrificed. Something great earned. So it is."),
            new Line("Five fade. One burns brighter. Sëiä.", "Five fade away. One burns brighter. So it is."),
        };

        /// <summary>
        /// Two entries, so after the first pick they strictly alternate, as with every two-entry
        /// set here.
        /// </summary>
        internal static readonly Line[] ConstructorUse = new Line[] {
            new Line("Scrap kaë. Form ūm. Sëiä.", "Scrap given. A form taken. So it is."),
            new Line("Säethïr, it shapes. Sëiä.", "Again, it takes shape. So it is."),
        };
        /// <summary>
        /// One entry. Random.Range(0, 1) always returns 0, and the repeat branch needs Length &gt;
        /// 1, so this array always yields its only line while lastPicked simply stores 0 for it.
        /// The same holds for the four one-entry sets that follow.
        /// </summary>
        internal static readonly Line[] ConstructorLunar = new Line[] {
            new Line("Lunar grävaal. It knows you.", "A great lunar thing. It knows you."),
        };
        internal static readonly Line[] ConstructorTemp = new Line[] {
            new Line("Brief. Ënnuvaal will take it back.", "Brief. Time will take it back."),
        };
        internal static readonly Line[] ConstructorHex = new Line[] {
            new Line("Hexed. Kaë with care. Sëiä.", "Hexed. Given with care. So it is."),
        };
        /// <summary>
        /// Both strings match the void pattern, 'Nūllaveth' and 'The void'. Plain rewrites the
        /// second to 'The Void', so even this one-line set gets the purple newtvoid span, wavered
        /// in both forms.
        /// </summary>
        internal static readonly Line[] ConstructorVoid = new Line[] {
            new Line("Nūllaveth answers. Rarely.", "The void answers. Rarely."),
        };
        /// <summary>
        /// One entry with no void or pearl word; like the other single-entry arrays, Pick always
        /// returns index 0 for it.
        /// </summary>
        internal static readonly Line[] ConstructorNone = new Line[] {
            new Line("Nothing kaë. Nothing ūm. Sëiä.", "Nothing given. Nothing taken. So it is."),
        };

        /// <summary>
        /// Three entries. The first two hold void words: 'Nūllaveth' is kept verbatim and 'The
        /// void' becomes 'The Void'; the third has none. When the void lens is the party's only
        /// translating voice, any translated line, including these, is shown in #C9A6FF.
        /// </summary>
        internal static readonly Line[] LensWarning = new Line[] {
            new Line("Nūllaveth in your eyes. Not here, vëshaal.", "The void in your eyes. Not here, traveler."),
            new Line("Careful. Nūllaveth looks back. Sëiä.", "Careful. The void looks back. So it is."),
            new Line("Those eyes. Lower them, vëshaal.", "Those eyes. Lower them, traveler."),
        };

        /// <summary>
        /// Three entries, not essential and without any matched word. The 'Hm hm hm.' letters still
        /// take part in the untranslated offset pattern like any other letters.
        /// </summary>
        internal static readonly Line[] TricornLaugh = new Line[] {
            new Line("Hm hm hm. A trophy? Of me? Sëiä.", "Heh heh heh. A trophy? Of me? So it is."),
            new Line("Ha. Ënnuvaal has seen braver hunters.", "Ha. Time has seen braver hunters."),
            new Line("Hm hm. Nice hat, vëshaal. Kaë nothing.", "Heh heh. Nice hat, traveler. It gets you nothing."),
        };

        /// <summary>
        /// Four entries, not essential. Neither 'Lunar' nor 'lunar' is in voidWord, so these lines
        /// carry no colored span.
        /// </summary>
        internal static readonly Line[] Bud = new Line[] {
            new Line("Lunar mïnthar. Fair coin. Sëiä.", "A lunar trade. Fair coin. So it is."),
            new Line("Lïessaë of the moon. Handle carefully.", "Fortune of the moon. Handle carefully."),
            new Line("Coin kaë. Curse ūm. Sëiä.", "Coin given. Curse taken. So it is."),
            new Line("Every gift costs. Ënnuvaal knows.", "Every gift costs. Time knows."),
        };

        /// <summary>
        /// Three entries with no pearl or void word. Pick's rule that the same index is never
        /// chosen twice in a row applies per array, so this set rotates independently of ChefBody's
        /// entries in the dictionaries.
        /// </summary>
        internal static readonly Line[] Chef = new Line[] {
            new Line("The cook returns. Eat, vëshaal. Ënnuvaal can wait.", "The cook is back. Eat, traveler. Time can wait."),
            new Line("Smoke and spice. Mïnthar of another kind. Sëiä.", "Smoke and spice. A trade of another kind. So it is."),
            new Line("His food is good. Do not tell him. Sëiä.", "His food is good. Don't tell him. So it is."),
        };

        /// <summary>
        /// Three entries, none matched by voidWord. After one of them is spoken, each of the other
        /// two has an even chance next time.
        /// </summary>
        internal static readonly Line[] MeridianParadox = new Line[] {
            new Line("Two sons. One throne. Ënnuvaal ties itself in knots again. Sëiä.", "Two sons. One throne. Time ties itself in knots again. So it is."),
            new Line("You go to meet yourself, vëshaal. Ënnuvaal laughs.", "You go to meet yourself, traveler. Time laughs."),
            new Line("A son, fighting his own shadow. Ënnuvaal has seen stranger. Barely.", "A son, fighting his own shadow. Time has seen stranger. Barely."),
        };

        /// <summary>
        /// Two entries, both holding void words in both strings. The lines alternate, and each time
        /// 'Nūllaveth' or 'The Void' is rendered as a purple wavered link.
        /// </summary>
        internal static readonly Line[] PromiseKept = new Line[] {
            new Line("A promise, kept. Nūllaveth spits you back. Sëiä.", "A promise, kept. The void spits you back. So it is."),
            new Line("Nūllaveth took you, and the promise took you back. Ënnuvaal is amused.", "The void took you, and the promise took you back. Time is amused."),
        };

        /// <summary>
        /// Three entries without colored words. The chance of repeating the last line is zero, and
        /// each of the other two has probability 1/2.
        /// </summary>
        internal static readonly Line[] Tickle = new Line[] {
            new Line("Hm hm. That tickles, vëshaal.", "Heh heh. That tickles, traveler."),
            new Line("Tickles. Ënnuvaal has struck harder.", "It tickles. Time has struck harder."),
            new Line("Ha. A feather. Again? Sëiä.", "Ha. A feather. Again? So it is."),
        };
        /// <summary>
        /// Three entries. The first two contain 'Nūllaveth' or 'The void'; the third has no void
        /// word. VoidLostSolo below reads VoidLost[0] while the class initializes, so this field
        /// must come first.
        /// </summary>
        internal static readonly Line[] VoidLost = new Line[] {
            new Line("Nūllaveth ūm. Sëiä.", "The void takes. So it is."),
            new Line("Lost. Nūllaveth keeps what it takes. Out.", "Lost. The void keeps what it takes. Out."),
            new Line("Ënnuvaal forgets them already. Go.", "Time has already forgotten them. Go."),
        };
        /// <summary>
        /// Holds VoidLost[0] by reference plus two new Lines. Its separate lastPicked slot means
        /// picks from VoidLost do not affect which of these is avoided.
        /// </summary>
        internal static readonly Line[] VoidLostSolo = new Line[] {
            VoidLost[0],
            new Line("Lost. Nūllaveth keeps what it takes.", "Lost. The void keeps what it takes."),
            new Line("Ënnuvaal forgets you already.", "Time has already forgotten you."),
        };

        /// <summary>
        /// Three entries, not essential. 'the moon' is not part of voidWord, so nothing here is
        /// colored.
        /// </summary>
        internal static readonly Line[] Commencement = new Line[] {
            new Line("The brother waits above. Väelith opens.", "The brother waits above. The door opens."),
            new Line("Hatred on a throne. Go, vëshaal. Sëiä.", "Hatred sits on a throne. Go, traveler. So it is."),
            new Line("Ënnuvaal bends toward the moon. He is waiting.", "Time bends toward the moon. He is waiting."),
        };
        /// <summary>
        /// Three entries, none matched by the void or pearl pattern; outside Essential, so a
        /// disabled Chatter switch silences them unless a user is targeted.
        /// </summary>
        internal static readonly Line[] Farewell = new Line[] {
            new Line("Go well, vëshaal. Sëiä.", "Go well, traveler. So it is."),
            new Line("Ënnuvaal walks with you. Until again.", "Time walks with you. Until we meet again."),
            new Line("Leave, then. Väelith remembers you.", "Leave, then. The door remembers you."),
        };
        /// <summary>
        /// Five entries. Example: with previous index 4 and a draw of 4, an offset of 3 gives (4 +
        /// 3) % 5 = 2. Each of the four other lines ends up with probability 1/4. In 'Mmh?
        /// Vëshaal... thäl?' the question marks and dots are copied unchanged by Waver.
        /// </summary>
        internal static readonly Line[] Kick = new Line[] {
            new Line("Hëh. Ënnuvaal laughs. Out.", "Heh. Even time laughs. Out you go."),
            new Line("Vëshaal... out. Ënnuvaal will wait for you.", "Traveler... out. Time will wait for you."),
            new Line("Strike again. Ënnuvaal forgets it already.", "Strike again. Time has already forgotten it."),
            new Line("Mmh. A moment's storm. Ënnuvaal passes it. Sëiä.", "Mmh. A storm for a moment. Time lets it pass. So it is."),
            new Line("Mmh? Vëshaal... thäl? Ënnuvaal blinked. Nothing.", "Mmh? Traveler... did something touch me? Time blinked. Nothing."),
        };

        /// <summary>
        /// Three entries without matched words. Untranslated, 'Vëshaal. Prove it.' has its letters
        /// offset in the repeating +0.06, -0.04, none pattern, which continues across the gap
        /// between sentences.
        /// </summary>
        internal static readonly Line[] Hallowed = new Line[] {
            new Line("Hallowed ground. Tread soft. Sëiä.", "Hallowed ground. Tread softly. So it is."),
            new Line("Ōrunvaal tests. Few pass.", "The trials test you. Few pass."),
            new Line("Vëshaal. Prove it.", "Traveler. Prove yourself."),
        };

        /// <summary>
        /// Three entries. 'Ǽurëlith' and 'Gold' are not in voidWord. char.IsLetter accepts 'Ǽ' and
        /// 'ë', so those characters are offset like plain Latin letters.
        /// </summary>
        internal static readonly Line[] Gilded = new Line[] {
            new Line("Ǽurëlith sleeps there. It wakes.", "Gold sleeps there. It wakes when you arrive."),
            new Line("Ǽurëlith. Guarded. Sëiä.", "Gold. Guarded. So it is."),
            new Line("Ǽurëlith walls. Old fury. Sëiä.", "Walls of gold. An old fury. So it is."),
        };

        /// <summary>
        /// Three entries; only the first holds void words, 'Nūllaveth' and 'The void'. The other
        /// two pass through Plain uncolored.
        /// </summary>
        internal static readonly Line[] VoidFields = new Line[] {
            new Line("Nūllaveth. Nothing. Everything.", "The void. Nothing. Everything."),
            new Line("Cells open. Few close them. Sëiä.", "The cells open. Few close them. So it is."),
            new Line("Lose yourself. Find more. Sëiä.", "Lose yourself there. Find more. So it is."),
        };

        /// <summary>
        /// Four entries. Only the first contains a void word: 'Deeper into the void.' is matched
        /// with its article and shown as 'Deeper into The Void.' in purple.
        /// </summary>
        internal static readonly Line[] VoidLocus = new Line[] {
            new Line("Nūllaveth deeper. It hungers. Sëiä.", "Deeper into the void. It hungers. So it is."),
            new Line("Sïgreth call. Answer carefully.", "The signals call. Answer them carefully."),
            new Line("Beyond, its kördhal. Vëshaal, beware.", "Beyond lies its heart. Traveler, beware."),
            new Line("What is ūm there... stays. Sëiä.", "What is taken there stays there. So it is."),
        };

        /// <summary>
        /// Three entries, none matched by voidWord, not essential.
        /// </summary>
        internal static readonly Line[] Altar = new Line[] {
            new Line("Ärkhavol. Stone father watches. Sëiä.", "The altar. The stone father watches. So it is."),
            new Line("Sand remembers his shadow. Sëiä.", "The sand remembers his shadow. So it is."),
            new Line("Väelith green. First step.", "A green door. The first step."),
        };

        /// <summary>
        /// Three entries, none matched by voidWord. Pick never repeats the previous index for this
        /// array.
        /// </summary>
        internal static readonly Line[] Colony = new Line[] {
            new Line("Higher. Ënnuvaal thins. Sëiä.", "Higher. Time grows thin. So it is."),
            new Line("Vïrenthal. Roots above stone.", "The colony. Roots grow above the stone."),
            new Line("Väelith green, säethïr. Closer.", "A green door, again. Closer now."),
        };

        /// <summary>
        /// Three entries. The lower-case 'ǽurëlith' in the third is not in any pattern, so it is
        /// wavered like ordinary text when untranslated.
        /// </summary>
        internal static readonly Line[] Dieback = new Line[] {
            new Line("Ǽurëlith leaves. Falling. Sëiä.", "Golden leaves. Falling. So it is."),
            new Line("Vïrenthal withers. Säethïr, yet higher.", "The colony withers. Again, yet higher."),
            new Line("Even ǽurëlith fades. He does not.", "Even gold fades. He does not."),
        };

        /// <summary>
        /// Three entries without void or pearl words, outside Essential.
        /// </summary>
        internal static readonly Line[] Meridian = new Line[] {
            new Line("The son waits. Unloved. Sëiä.", "The son waits. Unloved. So it is."),
            new Line("Father's shadow. Son's fury. Väelith ends here.", "The father's shadow. The son's fury. The path ends here."),
            new Line("Two brothers. Hatred. Passion. One son. Sëiä.", "Two brothers. One's hatred, the other's passion. One son. So it is."),
        };

        /// <summary>
        /// Keyed by array reference, because arrays do not override Equals or GetHashCode. Two
        /// arrays with identical contents therefore keep separate histories, and a newly built
        /// array always starts with none. Entries are never removed; the dictionary grows only with
        /// the number of distinct arrays ever passed to Pick and lives as long as the process.
        /// </summary>
        private static readonly Dictionary<Line[], int> lastPicked = new Dictionary<Line[], int>();
        /// <summary>
        /// Written into &lt;color=...&gt; tags by both VoidColor and Plain, so it must stay a value
        /// the rich-text color tag accepts. PearlYellow below is used the same way, by Plain only.
        /// </summary>
        internal const string VoidPurple = "#ED7FCD";
        /// <summary>
        /// Matches 'Nūllaveth'; 'void' or 'Void', optionally preceded by 'the ' or 'The '; and
        /// 'pearl' or 'Pearl', optionally plural and optionally preceded by 'Irradiant '. The \b
        /// anchors reject words that merely contain these, so 'Voidling' and 'pearly' do not match,
        /// while 'void-touched' does, because '-' is not a word character. Only the first letter
        /// varies in case, so 'VOID' is not matched.
        /// </summary>
        private static readonly Regex voidWord = new Regex(@"\b(Nūllaveth|(?:[Tt]he )?[Vv]oid|(?:Irradiant )?[Pp]earls?)\b");
        internal const string PearlYellow = "#FFEB04";

        /// <summary>
        /// Counts player controllers, not living bodies, so a dead player still counts, and an
        /// empty list also reads as Solo. With two players connected this is false even if one of
        /// them has no body.
        /// </summary>
        internal static bool Solo => PlayerCharacterMasterController.instances.Count <= 1;

        /// <summary>
        /// Returns null when the TransmitterTranslates setting is off, before any catalog lookup,
        /// or when the catalog has no item under that name. FindItemIndex gives ItemIndex.None for
        /// an unknown name, and that case becomes null instead of being passed to GetItemDef.
        /// AnyoneCanTranslate treats null as no transmitter and skips its inventory test.
        /// </summary>
        private static ItemDef Transmitter() {
            if (!Plugin.TransmitterTranslates.Value) return null;
            ItemIndex i = ItemCatalog.FindItemIndex("DEGENERATEITEMS_HEAVENTRANSMITTER_NAME");
            return i != ItemIndex.None ? ItemCatalog.GetItemDef(i) : null;
        }

        /// <summary>
        /// Decides whether any player, dead or alive, makes the line readable, and returns the
        /// color and source label Send puts on translated text. Each qualifying survivor kind and
        /// each qualifying item kind counts once for the whole party, however many players share
        /// it. Both out values are assigned on every path, including the AlwaysTranslate override,
        /// since C# requires it and Send reads them.
        /// </summary>
        private static bool AnyoneCanTranslate(out string color, out string source) {
            // Looked up once per call rather than once per player. When it is null, the
            // transmitter test below is skipped for everyone.
            ItemDef transmitter = Transmitter();

            // The flags are party-wide. The first player who qualifies sets a flag and nothing
            // clears it, so two players on the same survivor still add only one to the counts
            // below.
            bool voidLens = false;
            bool transmitterCarried = false;
            bool heretic = false;
            bool artificer = false;
            bool acrid = false;
            bool chirr = false;
            bool falseSon = false;

            // Walks every player controller, not only the one a targeted line goes to. A private
            // line is therefore translated whenever anyone in the party qualifies.
            foreach (PlayerCharacterMasterController p in PlayerCharacterMasterController.instances) {
                // A null or destroyed controller, or one without a master, is skipped. Unity's
                // bool conversion reads a destroyed object as false.
                if (!p || !p.master) continue;
                // The inventory comes from the master rather than the body, so items still count
                // for a player whose body is dead. inv may itself be null, which is why every item
                // test below checks it first.
                Inventory inv = p.master.inventory;
                if (inv && inv.GetItemCountPermanent(DLC1Content.Items.CritGlassesVoid) > 0) voidLens = true;
                // Runs only when Transmitter returned an item; a null ItemDef fails the first
                // operand and the count is never read.
                if (transmitter && inv && inv.GetItemCountPermanent(transmitter) > 0) transmitterCarried = true;

                // A player without a body gets an empty name, as does a body whose index has no
                // catalog name, so the string tests below never see null. Such a player can still
                // set the heretic flag through items, but never through a survivor name.
                CharacterBody body = p.master.GetBody();
                string bodyName = body ? BodyCatalog.GetBodyName(body.bodyIndex) ?? string.Empty : string.Empty;
                // Either a body name containing 'Heretic' in any letter case, or an inventory
                // holding all four heresies per HasAllHeresies, sets the flag. For example, a
                // player on CommandoBody carrying all four counts as heretic.
                if (bodyName.IndexOf("Heretic", StringComparison.OrdinalIgnoreCase) >= 0 || HasAllHeresies(inv)) heretic = true;
                // MageBody, CrocoBody and FalseSonBody must match exactly, while Chirr is a
                // case-insensitive substring test, so any body name containing 'chirr' counts.
                if (bodyName == "MageBody") artificer = true;
                if (bodyName == "CrocoBody") acrid = true;
                if (bodyName.IndexOf("Chirr", StringComparison.OrdinalIgnoreCase) >= 0) chirr = true;
                if (bodyName == "FalseSonBody") falseSon = true;
            }

            // Counts the distinct survivor kinds present, from 0 to 5. Example: two players on
            // MageBody plus one on CrocoBody set the artificer and acrid flags, so lunar is 2, not
            // 3.
            int lunar = (heretic ? 1 : 0) + (artificer ? 1 : 0) + (acrid ? 1 : 0)
                + (chirr ? 1 : 0) + (falseSon ? 1 : 0);
            // Items add at most 2, so voices ranges from 0 to 7. A party with one MageBody player
            // and the void lens gives lunar 1, items 1 and voices 2, which falls to the last color
            // choice below.
            int items = (voidLens ? 1 : 0) + (transmitterCarried ? 1 : 0);
            int voices = lunar + items;

            // A lone transmitter is mint, a lone void lens lavender,
            // anything else periwinkle.
            if (voices == 1 && transmitterCarried) color = "#8CFFC1";
            else if (voices == 1 && voidLens) color = "#C9A6FF";
            else color = "#AFC8FF";
            // If any survivor kind qualifies, the label names survivors only, and items are left
            // out even though they raised voices and affected the color. With MageBody and the
            // void lens present, source is 'Artificer'.
            List<string> names = new List<string>();
            if (lunar > 0) {
                if (heretic) names.Add("Heretic");
                if (artificer) names.Add("Artificer");
                if (acrid) names.Add("Acrid");
                if (chirr) names.Add("Chirr");
                if (falseSon) names.Add("False Son");
            } else {
                // Item labels are localized display names read through each item's nameToken, so
                // they follow the game's current language. The survivor labels above are fixed
                // English text.
                if (voidLens) names.Add(Language.GetString(DLC1Content.Items.CritGlassesVoid.nameToken));
                // transmitterCarried is set only when transmitter was non-null, so this
                // dereference is reached only after an item was actually found.
                if (transmitterCarried) names.Add(Language.GetString(transmitter.nameToken));
            }
            // With no qualifying player, names is empty and source becomes the empty string, and
            // Send then adds no bracketed label.
            source = string.Join(", ", names);

            // AlwaysTranslate overrides everything above: it forces the default color, clears the
            // label so broadcasts carry no bracket, and returns true even when voices is 0. The
            // scan has still run by this point, so its cost is paid either way.
            if (Plugin.AlwaysTranslate.Value) {
                color = "#AFC8FF";
                source = string.Empty;
                return true;
            }
            // Without the override, one survivor kind or one item anywhere in the party is enough
            // to translate.
            return voices > 0;
        }

        // Heretic: all four heresies in one inventory.
        internal static bool HasAllHeresies(Inventory inv) {
            // Needs a live inventory and a permanent count above zero of each of the four lunar
            // replacement items. The && chain short-circuits, so a null or destroyed inventory
            // returns false before any count is read, and holding three of the four also returns
            // false.
            return inv
                && inv.GetItemCountPermanent(RoR2Content.Items.LunarPrimaryReplacement) > 0
                && inv.GetItemCountPermanent(RoR2Content.Items.LunarSecondaryReplacement) > 0
                && inv.GetItemCountPermanent(RoR2Content.Items.LunarUtilityReplacement) > 0
                && inv.GetItemCountPermanent(RoR2Content.Items.LunarSpecialReplacement) > 0;
        }

        /// <summary>
        /// Returns an index into lines rather than the Line itself, and records it so the next call
        /// with the same array avoids it. The array must not be empty; Say checks Length before
        /// calling.
        /// </summary>
        private static int Pick(Line[] lines) {
            // Unity's integer Random.Range excludes its maximum, so the draw is 0 to Length - 1.
            int i = UnityEngine.Random.Range(0, lines.Length);
            int previous;
            // The redraw happens only for arrays with two or more entries that already have a
            // recorded pick, and only when the new draw equals that recorded index.
            if (lines.Length > 1 && lastPicked.TryGetValue(lines, out previous) && i == previous) {
                // Adding an offset from 1 to Length - 1 and wrapping always lands on a different
                // index, and leaves every other index equally likely. With Length 3 and previous
                // 0, a first draw of 0 (chance 1/3) moves to 1 or 2 evenly, so each ends at 1/3 +
                // 1/6 = 1/2. With Length 2 the offset is always 1, so the array strictly
                // alternates.
                i = (i + UnityEngine.Random.Range(1, lines.Length)) % lines.Length;
            }
            // Stored on every call, including calls whose line is later dropped by Say's delayed
            // checks, so a line that never went out still counts as the previous one.
            lastPicked[lines] = i;
            return i;
        }

        // Essential sets speak regardless of the chatter switch.
        private static bool Essential(Line[] lines) {
            // Compares array references with ==, not contents, so only these exact fields count. A
            // copied or newly built array holding the same lines is treated as chatter. Sets not
            // listed here, such as RockHintLines or TradeIntro, are silenced by a disabled Chatter
            // setting unless a user is targeted.
            return lines == PurifyHint || lines == PurifyHintSolo
                || lines == RockCarried || lines == RockCarriedSolo
                || lines == PearlLines || lines == PurifyLines
                || lines == RefineLines || lines == RockLines;
        }

        /// <summary>
        /// Picks a line now and sends it after the delay. It goes to one player when user is set,
        /// or to everyone otherwise. keep is used only on the targeted path. A null or empty array
        /// is ignored.
        /// </summary>
        internal static void Say(Line[] lines, float delay = 1.2f, NetworkUser user = null, bool keep = false) {
            // The catch covers the checks, the pick and an immediate Send. A delayed Send runs
            // later from the scheduled callback, after this block has already returned.
            try {
                // The NewtSpeaks setting silences everything, including essential and targeted
                // lines. The null and empty test also keeps Pick from indexing an empty array.
                if (!Plugin.NewtSpeaks.Value || lines == null || lines.Length == 0) return;
                // Speech happens only on the server and only in the bazaar; a client, or the
                // server on any other stage, returns here.
                if (!NetworkServer.active || !NewtEvents.IsBazaar()) return;
                // Chatter gates only broadcasts. A line aimed at one user, or any array Essential
                // accepts, passes even when Chatter is off.
                if (!Plugin.Chatter.Value && user == null && !Essential(lines)) return;
                // The line is fixed here, before any delay. If the party changes during the wait,
                // what is said stays the same; only how it is shown can change.
                Line picked = lines[Pick(lines)];
                // A zero or negative delay sends synchronously, still inside this try. The default
                // waits 1.2 seconds.
                if (delay <= 0f) { Send(picked, user, keep); return; }
                // The server or stage can change during the wait, so both checks run again before
                // sending, and a line for one player who has left meanwhile is dropped rather than
                // broadcast. Translation is worked out in Send, so it reflects the party at send
                // time, not at pick time.
                Plugin.Delay(delay, () => {
                    // 'user is null' is a plain reference test that bypasses Unity's overloaded
                    // equality, so only a call made without a user broadcasts. A NetworkUser
                    // destroyed during the wait is still non-null as a reference but converts to
                    // false, so the second test fails and nothing is sent.
                    if (NetworkServer.active && NewtEvents.IsBazaar() && (user is null || user)) Send(picked, user, keep);
                });
            } catch (Exception ex) {
                // Exceptions are logged and not rethrown, so a failing line does not propagate
                // into the caller of Say.
                Plugin.Log.LogError(ex);
            }
        }

        /// <summary>
        /// Builds the final rich-text message from one Line and delivers it. Translation and color
        /// come from the whole party at this moment, not from the target alone, and the bracketed
        /// source label is added only to broadcasts.
        /// </summary>
        private static void Send(Line line, NetworkUser target = null, bool keep = false) {
            string color;
            string source;
            // Runs on every send, so each line rescans all players. Two lines spoken a second
            // apart can differ if someone picked up or dropped an item in between.
            bool translated = AnyoneCanTranslate(out color, out source);
            // Translated text is line.English inside guillemets, in the color AnyoneCanTranslate
            // chose; its ordinary words are not wavered, though Plain still wavers void words.
            // Otherwise line.Tongue is shown in the fixed color with wider letter spacing, and
            // every letter is offset by Waver.
            string heard = translated
                ? "<color=" + color + "><i>«" + VoidColor(line.English, false) + "»</i></color>"
                : "<color=#AFC8FF><i><cspace=0.08em>" + VoidColor(line.Tongue, true) + "</cspace></i></color>";
            // Example: with one MageBody player and no override, a broadcast of English text
            // 'Pearls. Fair.' becomes italic #AFC8FF text in guillemets, with 'Pearls' in
            // PearlYellow, followed by a small grey '[Artificer]'.
            if (translated && target == null && !string.IsNullOrEmpty(source)) {
                heard += " <size=80%><color=#9A9AA3>[" + source + "]</color></size>";
            }
            // The speaker prefix and the heard text sit inside one 120% size tag, so both render
            // larger than normal chat.
            string body = "<size=120%><color=#AFC8FF>Newt:</color> "
                + heard + "</size>";
            // A targeted line skips both the Speaking flag and the broadcast. It returns after its
            // own try block, so when sending fails the error is logged and no broadcast is
            // attempted in its place.
            if (target != null) {
                try {
                    // The message carries the target's netId, the formatted body and keep, and is
                    // sent to clients; which client displays it is decided by NewtChatMessage.
                    new NewtChatMessage(target.netId, body, keep).Send(NetworkDestination.Clients);
                    // Once the chat has gone out, the first body whose object name starts with
                    // ShopkeeperBody gets an FxKind.Speak message, and the loop stops there. If no
                    // such body exists, the chat is still sent, just with no effect. StartsWith
                    // rather than equality also matches names with a suffix, such as Unity's
                    // '(Clone)'.
                    foreach (CharacterBody shopBody in CharacterBody.readOnlyInstancesList) {
                        if (shopBody && shopBody.name.StartsWith("ShopkeeperBody", StringComparison.Ordinal)) {
                            NewtFxMessage.Send(shopBody.gameObject, FxKind.Speak);
                            break;
                        }
                    }
                } catch (Exception ex) { Plugin.Log.LogError(ex); }
                return;
            }
            // Set before the broadcast so that anything run from inside SendBroadcastChat sees it.
            // The finally below clears it even if the send or the effect throws, so it is false
            // again whenever this method returns.
            Speaking = true;
            try {
                // The formatted body is passed as the message's baseToken, so every client
                // receives the same already-formatted string.
                Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = body });
                // The same shopkeeper lookup as the targeted path. The effect is sent only if the
                // broadcast call returned without throwing.
                foreach (CharacterBody shopBody in CharacterBody.readOnlyInstancesList) {
                    if (shopBody && shopBody.name.StartsWith("ShopkeeperBody", StringComparison.Ordinal)) {
                        NewtFxMessage.Send(shopBody.gameObject, FxKind.Speak);
                        break;
                    }
                }
            } catch (Exception ex) {
                Plugin.Log.LogError(ex);
            } finally {
                Speaking = false;
            }
        }

        /// <summary>
        /// Splits text at {v}...{/v} markers. Text outside the markers goes through Plain; each
        /// marked span is wrapped in VoidPurple with a newtvoid link and is wavered only when waver
        /// is true. Marked text never reaches Plain, so a void or pearl word inside a span is not
        /// colored twice. For 'What the void took, Ënnuvaal can return. Bring me your
        /// {v}nūllkaë{/v}. Sëiä.', Plain turns 'the void' into 'The Void', then the span follows,
        /// then Plain gets '. Sëiä.'.
        /// </summary>
        private static string VoidColor(string text, bool waver) {
            StringBuilder sb = new StringBuilder();
            int start = 0;
            // An empty string skips the loop and yields an empty result; a null text throws on
            // Length.
            while (start < text.Length) {
                // An ordinal search, so the opening marker must be exactly '{v}' in lower case.
                int found = text.IndexOf("{v}", start, StringComparison.Ordinal);
                if (found < 0) {
                    // With no further marker, the remaining text goes through Plain once and the
                    // loop ends.
                    sb.Append(Plain(text.Substring(start), waver));
                    break;
                }
                // The closing marker is searched from the opening one onward. A second '{v}'
                // inside an open span is not treated as nested and shows up as literal text in the
                // span.
                int close = text.IndexOf("{/v}", found, StringComparison.Ordinal);
                // Without a closing marker, the span runs to the end of the text, so everything
                // after an unmatched '{v}' is colored.
                if (close < 0) close = text.Length;
                // The unmarked text between the previous span, or the start, and this marker. It
                // is empty when two spans touch or the text begins with a marker.
                string word = text.Substring(start, found - start);
                // Skips the three characters of '{v}'. For 'ab{v}cd{/v}', found is 2 and close is
                // 7, so inside is Substring(5, 2), which is 'cd'.
                string inside = text.Substring(found + 3, close - found - 3);
                sb.Append(Plain(word, waver));
                // Uses the same newtvoid link id that Plain puts on matched void words, so both
                // kinds of void text share one link name.
                sb.Append("<color=").Append(VoidPurple).Append("><link=\"newtvoid\">")
                  .Append(waver ? Waver(inside) : inside).Append("</link></color>");
                // Moves past the four characters of '{/v}'; in the example above, start becomes
                // Min(11, 11) = 11 and the loop ends. When the closing marker was absent, close
                // equals Length, and Min holds start at Length.
                start = Math.Min(text.Length, close + 4);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Colors every voidWord match in text that contains no markers. Pearl words turn
        /// PearlYellow with no link or waver. Void words are replaced by a normalized name in
        /// VoidPurple with the newtvoid link and are always wavered. The waver flag governs only
        /// the text between matches.
        /// </summary>
        private static string Plain(string text, bool waver) {
            StringBuilder sb = new StringBuilder();
            int start = 0;
            // Matches arrive in order without overlap, so start only moves forward. An empty text
            // yields no matches and returns empty.
            foreach (Match m in voidWord.Matches(text)) {
                // The unmatched text before this match. It is empty when two matches are adjacent
                // or when the text starts with a match.
                string word = text.Substring(start, m.Index - start);
                sb.Append(waver ? Waver(word) : word);
                // 'earl' appears in every pearl alternative ('Pearl', 'pearls', 'Irradiant Pearl')
                // and in no void alternative, so this one substring test tells the two kinds
                // apart. Pearl text keeps its original letters and case.
                bool pearl = m.Value.IndexOf("earl", StringComparison.Ordinal) >= 0;
                if (pearl) {
                    // Pearls in yellow.
                    sb.Append("<color=").Append(PearlYellow).Append(">").Append(m.Value).Append("</color>");
                } else {
                    // A match starting with 'Nū' is Nūllaveth and is kept as written. Every other
                    // void match is either four letters ('void' or 'Void') or includes the article
                    // ('the void', 'The Void' and so on). Length above 4 therefore maps to 'The
                    // Void' and length 4 to 'Void', which normalizes the case. For example,
                    // 'void-touched' matches 'void' and is shown as 'Void-touched'.
                    string inside = m.Value.StartsWith("Nū", StringComparison.Ordinal)
                        ? m.Value
                        : (m.Value.Length > 4 ? "The Void" : "Void");
                    sb.Append("<color=").Append(VoidPurple).Append("><link=\"newtvoid\">")
                      .Append(Waver(inside)).Append("</link></color>");
                }
                // The next stretch of unmatched text starts right after this match.
                start = m.Index + m.Length;
            }
            // The text after the last match, or the whole text when nothing matched.
            string rest = text.Substring(start);
            sb.Append(waver ? Waver(rest) : rest);
            return sb.ToString();
        }

        /// <summary>
        /// Wraps letters in voffset tags in a repeating three-step pattern of +0.06em, -0.04em and
        /// no tag. Only letters advance the pattern; spaces, digits and punctuation are copied as
        /// they are and carry no offset. The counter starts at 0 on each call, so every segment
        /// that Plain or VoidColor passes in begins the pattern afresh.
        /// </summary>
        private static string Waver(string line) {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (char c in line) {
                // char.IsLetter is true for accented letters such as 'ë' and 'ä', so the diacritic
                // letters in the strings take part in the pattern.
                if (char.IsLetter(c)) {
                    // Example for 'Sëiä': S is letter 0 (+0.06), ë is letter 1 (-0.04), i is
                    // letter 2 (no tag), and ä is letter 3 (+0.06 again).
                    float y = i % 3 == 0 ? 0.06f : i % 3 == 1 ? -0.04f : 0f;
                    // Incremented for every letter, including the third ones that get no tag,
                    // which keeps the period at three.
                    i++;
                    if (y != 0f) {
                        // InvariantCulture forces a '.' decimal separator; under a locale that
                        // writes '0,06', the tag value would not parse as a number.
                        sb.Append("<voffset=").Append(y.ToString(CultureInfo.InvariantCulture)).Append("em>")
                          .Append(c).Append("</voffset>");
                        continue;
                    }
                }
                // Non-letters, and every third letter, are appended here unchanged.
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
