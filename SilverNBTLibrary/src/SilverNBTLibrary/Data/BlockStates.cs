/*
 * Maps each registered block id's metadata values 0-15 to named property values, and picks each
 * block's default property values. RegisterStates drives it, giving States a compact spec per id,
 * or Halves for blocks split into a lower and an upper part. States decodes the spec straight into
 * BlockInfos[id].Metadata and DefaultStatus. The string constants hold specs that several ids
 * share, and Numbers writes specs for numeric ranges. Every States call replaces DefaultStatus, so
 * Halves must set its own default after both of its calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace SilverNBTLibrary.Data {
    public static partial class BlockData {
        public partial class BlockRegistry {
            private const string Colors = "color=white,orange,magenta,light_blue,yellow,lime,pink,gray,silver,cyan,purple,blue,brown,green,red,black";
            /// <summary>
            /// Bare wood names with no property name: callers prefix "variant=" or "type=", and
            /// append ",," where a second property must start at metadata 8.
            /// </summary>
            private const string Woods = "oak,spruce,birch,jungle,acacia,dark_oak";
            /// <summary>
            /// Six facings, default north. Ids that add a property append ",," to pad the list to
            /// eight slots, so that property adds 8: for id 23, metadata 9 is facing=up,
            /// triggered=true.
            /// </summary>
            private const string Facings = "facing=down,up,*north,south,west,east";
            /// <summary>
            /// Four facings fill bits 0-1, so a property after it counts in fours: with delay (ids
            /// 93, 94), metadata 6 is facing=north, delay=2.
            /// </summary>
            private const string Horizontal = "facing=south,west,*north,east";
            /// <summary>
            /// The two empty leading slots are gaps, so only metadata 2-5 get a state (north,
            /// south, west, east); 0, 1 and 6-15 stay empty.
            /// </summary>
            private const string Wall = "facing=,,*north,south,west,east";
            /// <summary>
            /// Metadata 0 is a gap and 1-5 are east, west, south, north, up, with up as the
            /// default.
            /// </summary>
            private const string Torch = "facing=,east,west,south,north,*up";
            /// <summary>
            /// Facing is padded to eight slots, two of them empty, so powered=true adds 8: metadata
            /// 12 is facing=north, powered=true.
            /// </summary>
            private const string Button = "facing=down,east,west,south,*north,up,, powered=false,true";
            /// <summary>
            /// Facing takes bits 0-1 and half adds 4: metadata 6 is facing=south, half=top.
            /// </summary>
            private const string Stairs = "facing=east,west,south,*north half=bottom,top";
            /// <summary>
            /// Facing takes 0-3, open adds 4 and half adds 8; north is listed first, so it would be
            /// the default even without the star.
            /// </summary>
            private const string Trapdoor = "facing=*north,south,west,east open=false,true half=bottom,top";
            private const string Door = "facing=east,south,west,north open=false,true";
            /// <summary>
            /// Only the upper part of a door: Halves stores it from metadata 8, where hinge and
            /// powered fill 8-11 and 12-15 stay empty.
            /// </summary>
            private const string DoorTop = "hinge=left,right powered=false,true";
            private const string Gate = "facing=south,west,*north,east open=false,true powered=false,true";
            /// <summary>
            /// Six shapes plus two gaps make eight slots, so powered=true adds 8, and metadata 6,
            /// 7, 14 and 15 have no state.
            /// </summary>
            private const string PoweredRail = "shape=north_south,east_west,ascending_east,ascending_west,ascending_north,ascending_south,, powered=false,true";
            private const string StoneSlabs = "variant=stone,sand,wood_old,cobblestone,brick,stone_brick,nether_brick,quartz";
            /// <summary>
            /// Nine slots with gaps place y, x and z at metadata 0, 4 and 8; metadata 9 wraps back
            /// to y but leaves rest 1, so it is not stored.
            /// </summary>
            private const string Pillar = "axis=y,,,,x,,,,z";
            /// <summary>
            /// Sixteen slots with 11-13 empty; all_outside at 14 is the default.
            /// </summary>
            private const string Mushroom = "variant=all_inside,north_west,north,north_east,west,center,east,south_west,south,south_east,stem,,,,*all_outside,all_stem";

            /// <summary>
            /// The block states that Minecraft 1.12 keeps in metadata.
            /// </summary>
            private static void RegisterStates() {
                States(1, "variant=stone,granite,smooth_granite,diorite,smooth_diorite,andesite,smooth_andesite");
                States(3, "variant=dirt,coarse_dirt,podzol");
                States(5, "variant=" + Woods);
                // Six wood types and two gaps give eight slots, so stage=1 adds 8.
                States(6, "type=" + Woods + ",, stage=0,1");
                // The same sixteen-level spec is stored for four ids.
                foreach (int id in new[] { 8, 9, 10, 11 }) States(id, Numbers("level", 0, 15));
                States(12, "variant=sand,red_sand");
                States(17, "variant=oak,spruce,birch,jungle axis=y,x,z,none");
                // decayable adds 4 and check_decay adds 8; the starred check_decay=true makes
                // DefaultStatus differ from metadata 0, which has check_decay=false.
                States(18, "variant=oak,spruce,birch,jungle decayable=true,false check_decay=false,*true");
                States(19, "wet=false,true");
                States(23, Facings + ",, triggered=false,true");
                States(24, "type=sandstone,chiseled_sandstone,smooth_sandstone");
                States(26, Horizontal + " occupied=false,true part=foot,head");
                States(27, PoweredRail);
                States(28, PoweredRail);
                States(29, Facings + ",, extended=false,true");
                States(31, "type=dead_bush,tall_grass,fern");
                States(33, Facings + ",, extended=false,true");
                States(34, Facings + ",, type=normal,sticky");
                States(35, Colors);
                States(36, Facings + ",, type=normal,sticky");
                // A one-value property uses no bits: rest % 1 is 0 and rest / 1 leaves rest as it
                // was, so only metadata 0 gets a state.
                States(37, "type=dandelion");
                States(38, "type=poppy,blue_orchid,allium,houstonia,red_tulip,orange_tulip,white_tulip,pink_tulip,oxeye_daisy");
                States(43, StoneSlabs + " seamless=false,true");
                States(44, StoneSlabs + " half=bottom,top");
                States(50, Torch);
                States(51, Numbers("age", 0, 15));
                States(54, Wall);
                States(55, Numbers("power", 0, 15));
                States(59, Numbers("age", 0, 7));
                States(60, Numbers("moisture", 0, 7));
                States(61, Wall);
                States(62, Wall);
                States(63, Numbers("rotation", 0, 15));
                States(65, Wall);
                States(66, "shape=north_south,east_west,ascending_east,ascending_west,ascending_north,ascending_south,south_east,south_west,north_west,north_east");
                States(68, Wall);
                States(69, "facing=down_x,east,west,south,*north,up_z,up_x,down_z powered=false,true");
                States(70, "powered=false,true");
                States(72, "powered=false,true");
                States(75, Torch);
                States(76, Torch);
                States(77, Button);
                // Numbers starts at 1 here, so metadata 0 is layers=1 and 7 is layers=8.
                States(78, Numbers("layers", 1, 8));
                States(81, Numbers("age", 0, 15));
                States(83, Numbers("age", 0, 15));
                States(84, "has_record=false,true");
                States(86, Horizontal);
                // Metadata 0 is a gap; 1 is x and 2 is z.
                States(90, "axis=,x,z");
                States(91, Horizontal);
                States(92, Numbers("bites", 0, 6));
                States(93, Horizontal + " delay=1,2,3,4");
                States(94, Horizontal + " delay=1,2,3,4");
                States(95, Colors);
                States(96, Trapdoor);
                States(97, "variant=stone,cobblestone,stone_brick,mossy_brick,cracked_brick,chiseled_brick");
                States(98, "variant=stonebrick,mossy_stonebrick,cracked_stonebrick,chiseled_stonebrick");
                States(99, Mushroom);
                States(100, Mushroom);
                States(104, Numbers("age", 0, 7));
                States(105, Numbers("age", 0, 7));
                // Four two-value properties fill all sixteen values, south in bit 0 up to east in
                // bit 3.
                States(106, "south=false,true west=false,true north=false,true east=false,true");
                States(107, Gate);
                States(115, Numbers("age", 0, 3));
                States(117, "has_bottle_0=false,true has_bottle_1=false,true has_bottle_2=false,true");
                States(118, Numbers("level", 0, 3));
                States(120, Horizontal + " eye=false,true");
                States(125, "variant=" + Woods);
                States(126, "variant=" + Woods + ",, half=bottom,top");
                States(127, Horizontal + " age=0,1,2");
                States(130, Wall);
                States(131, Horizontal + " attached=false,true powered=false,true");
                // Two powered values padded to four slots, so attached adds 4 and disarmed adds 8.
                States(132, "powered=false,true,, attached=false,true disarmed=false,true");
                States(137, Facings + ",, conditional=false,true");
                States(139, "variant=cobblestone,mossy_cobblestone");
                States(140, Numbers("legacy_data", 0, 15));
                States(141, Numbers("age", 0, 7));
                States(142, Numbers("age", 0, 7));
                States(143, Button);
                States(144, Facings + ",, nodrop=false,true");
                States(145, Horizontal + " damage=0,1,2");
                States(146, Wall);
                States(147, Numbers("power", 0, 15));
                States(148, Numbers("power", 0, 15));
                States(149, Horizontal + " mode=compare,subtract powered=false,true");
                States(150, Horizontal + " mode=compare,subtract powered=false,true");
                States(151, Numbers("power", 0, 15));
                // Slot 1 is a gap, and down, starred, is the default; enabled=false adds 8.
                States(154, "facing=*down,,north,south,west,east,, enabled=true,false");
                States(155, "variant=default,chiseled,lines_y,lines_x,lines_z");
                States(157, PoweredRail);
                States(158, Facings + ",, triggered=false,true");
                States(159, Colors);
                States(160, Colors);
                States(161, "variant=acacia,dark_oak,, decayable=true,false check_decay=false,*true");
                States(162, "variant=acacia,dark_oak,, axis=y,x,z,none");
                States(167, Trapdoor);
                States(168, "variant=prismarine,prismarine_bricks,dark_prismarine");
                States(170, Pillar);
                States(171, Colors);
                // Six variants fill lower metadata 0-5, while 6-7 overflow and stay empty; the
                // upper part keeps only facing, at 8-11.
                Halves(175, "variant=sunflower,syringa,double_grass,double_fern,double_rose,paeonia", Horizontal);
                States(176, Numbers("rotation", 0, 15));
                States(177, Wall);
                States(178, Numbers("power", 0, 15));
                States(179, "type=red_sandstone,chiseled_red_sandstone,smooth_red_sandstone");
                // One variant and seven gaps make eight slots, so only metadata 0 and 8 get a
                // state.
                States(181, "variant=red_sandstone,,,,,,, seamless=false,true");
                States(182, "variant=red_sandstone,,,,,,, half=bottom,top");
                States(198, "facing=down,*up,north,south,west,east");
                States(200, Numbers("age", 0, 5));
                States(202, Pillar);
                States(204, "variant=default");
                States(205, "variant=default,,,,,,, half=bottom,top");
                States(207, Numbers("age", 0, 3));
                States(210, Facings + ",, conditional=false,true");
                States(211, Facings + ",, conditional=false,true");
                States(212, Numbers("age", 0, 3));
                States(216, Pillar);
                States(218, "facing=down,up,north,*south,west,east,, powered=false,true");
                States(251, Colors);
                States(252, Colors);
                States(255, "mode=save,load,corner,data");
                foreach (int id in new[] { 53, 67, 108, 109, 114, 128, 134, 135, 136, 156, 163, 164, 180, 203 }) States(id, Stairs);
                // Doors go through Halves: lower facing and open at metadata 0-7, upper hinge and
                // powered at 8-11.
                foreach (int id in new[] { 64, 71, 193, 194, 195, 196, 197 }) Halves(id, Door, DoorTop);
                foreach (int id in new[] { 183, 184, 185, 186, 187 }) States(id, Gate);
                // Sixteen ids share one six-facing spec with up as the default; metadata 6-15
                // overflow and stay empty.
                for (int id = 219; id <= 234; id++) States(id, "facing=down,*up,north,south,west,east");
                for (int id = 235; id <= 250; id++) States(id, Horizontal);
            }

            /// <summary>
            /// A property whose values are the numbers from first to last.
            /// </summary>
            private static string Numbers(string name, int first, int last) {
                // Enumerable.Range takes a count, hence last - first + 1: Numbers("age", 0, 3)
                // gives "age=0,1,2,3".
                return name + "=" + string.Join(",", Enumerable.Range(first, last - first + 1));
            }

            /// <summary>
            /// Fills Metadata from offset on and the default status of a block from a spec such as
            /// "facing=east,west,south,*north half=bottom,top". Each property lists its values by index;
            /// the metadata is the first property's index, plus the next one's times the number of
            /// values before it, and so on. An empty value is a gap, and '*' marks the default value,
            /// which is otherwise the first.
            /// </summary>
            private static void States(int id, string spec, int offset = 0) {
                var info = BlockInfos[id];
                // Commas stay inside a token, so the ",, " padding must come before the space.
                // Every token must hold '=', since property[1] is read unchecked.
                var properties = spec.Split(' ').Select(p => p.Split('=')).ToArray();
                var defaults = new List<string>();
                foreach (var property in properties) {
                    var values = property[1].Split(',');
                    defaults.Add(property[0]);
                    // The starred value wins, else the first; the star is trimmed so stored values
                    // carry no marker.
                    defaults.Add((values.FirstOrDefault(v => v.StartsWith("*")) ?? values[0]).TrimStart('*'));
                }
                // Replaced on every call; -1 takes the place where a metadata entry holds its own
                // index.
                info.DefaultStatus = new BlockInfo.Status(-1, defaults.ToArray());

                // With offset 8 only meta 0-7 run, filling entries 8-15.
                for (int meta = 0; meta + offset < 16; meta++) {
                    var status = new List<string>();
                    int rest = meta;
                    foreach (var property in properties) {
                        var values = property[1].Split(',');
                        // Mixed-radix decoding: the remainder picks this property's value and the
                        // quotient carries on to the next. Example, Stairs meta 6: 6 % 4 = 2 gives
                        // south, then 1 % 2 = 1 gives top.
                        var value = values[rest % values.Length].TrimStart('*');
                        rest /= values.Length;
                        // An empty slot is a gap; rest = -1 keeps this meta from being stored.
                        if (value.Length == 0) {
                            rest = -1;
                            break;
                        }
                        status.Add(property[0]);
                        status.Add(value);
                    }
                    // rest is 0 only when every property decoded and nothing is left over. A
                    // positive rest means meta exceeds the product of the value counts (Stairs
                    // meta 8 leaves 1), so that Metadata entry is not written.
                    if (rest == 0) {
                        info.Metadata[meta + offset] = new BlockInfo.Status(meta + offset, status.ToArray());
                    }
                }
            }

            /// <summary>
            /// A two-block-tall block: the lower half keeps its properties in metadata 0-7, the upper
            /// half others from 8 on. Only "half" is common to both, so it alone is the default.
            /// </summary>
            private static void Halves(int id, string lower, string upper) {
                // The lower part gains half=lower, which has one value and so no bits, and fills
                // from metadata 0; a door's facing and open give 0-7.
                States(id, lower + " half=lower");
                // The upper part fills from metadata 8. With offset 8, States runs meta 0-7 only,
                // so it never writes past index 15.
                States(id, upper + " half=upper", 8);
                // Both calls replaced DefaultStatus, the second with the upper part's values, so
                // this line must run last.
                BlockInfos[id].DefaultStatus = new BlockInfo.Status(-1, "half", "lower");
            }
        }
    }
}
