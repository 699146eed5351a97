/*
 * Describes a classification model that has a name, a flag saying whether it can run, and its
 * classes, and that builds a classification job from an eCognition wrapper, a database, an input
 * cloud and tracks.
 */
using System.ComponentModel;
using Brimeto.eCognition.Engine;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.eCognition;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Models;

public interface IClassificationModel : INotifyPropertyChanged
{
    string Name { get; }
    bool CanExecute { get; }
    ClassificationClassViewModel[] Classes { get; }
    ClassificationJobBase CreateClassificationJob(ECognitionApiWrapper eCogInstance, Database db, Cloud inputCloud, BSplineTrack[] tracks);
}
