/*
 * Class ids that the rule sets and classification models give the points of a classified cloud.
 * The rail rule set uses Undefined to Vegetation; the generic models use the finer trackbed and
 * sleeper classes.
 */
namespace Brimeto.Rw.eCognition;

public enum ECognitionClass
{
    Undefined = 0,
    Ballast = 1,
    Rails = 2,
    Sleeper = 3,
    Pole = 4,
    Signs = 5,
    Buildings = 6,
    Wires = 7,
    Vegetation = 8,
    SleeperPlain = 9,
    SleeperSteel = 10,
    BallastCo = 11,
    BallastFouling = 12,
    TrackbedOther = 13,
    Building = 14,
    WireConductor = 15,
}
