/*
 * Declares the public contract of the engine wrapper together with the camera types it needs. Its
 * members fall into groups: image maps, camera images and point clouds added to a project, project
 * creation and saving, rule-set loading and analysis, typed rule-set variables, vector layers, and
 * classification models. Camera input splits shared intrinsics in CameraInformation from a
 * per-image pose in CameraFrameInformation, so one AddCameraImage call describes many photos of
 * the same camera.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NetTask = System.Threading.Tasks.Task;
using Brimeto.Sde;

namespace Brimeto.eCognition.Engine
{
    /// <summary>
    /// The cloud camera frame rotation order
    /// </summary>
    public enum CameraRotationOrder
    {
        /// <summary>
        /// Numbering starts at 1, so the zero value of a default CameraInformation matches none of
        /// these members.
        /// </summary>
        HPR = 1,
        HRP = 2,
        RPH = 3,
        PRH = 4
    }
    /// <summary>
    /// The cloud camera coordinate system
    /// </summary>
    public enum CameraCoordinateSystem
    {
        /// <summary>
        /// Zero is TopoDOT, so a CameraInformation left at its default selects it.
        /// </summary>
        TopoDOT = 0,
        TMX = 1
    }

    /// <summary>
    /// Pose of one camera image: position x, y, z plus roll, pitch and heading. One is paired with
    /// each image in MemoryCameraImage or CameraImage.
    /// </summary>
    public struct CameraFrameInformation
    {
        public double x;
        public double y;
        public double z;
        public double roll;
        public double pitch;
        public double heading;
    }

    /// <summary>
    /// Intrinsics shared by every image of one AddCameraImage call. The width and height are
    /// doubles even though they count pixels.
    /// </summary>
    public struct CameraInformation
    {
        /// <summary>
        /// The camera image pixel size in meters
        /// </summary>
        public double pixelSizeX;
        /// <summary>
        /// The camera image pixel size in meters
        /// </summary>
        public double pixelSizeY;
        /// <summary>
        /// The camera image width in pixels
        /// </summary>
        public double width;
        /// <summary>
        /// The camera image height in pixels
        /// </summary>
        public double height;
        /// <summary>
        /// The camera lens focal length in pixels
        /// </summary>
        public double focalLengthX;
        /// <summary>
        /// Y counterpart of focalLengthX.
        /// </summary>
        public double focalLengthY;

        /// <summary>
        /// The camera lens principal point offset in pixels
        /// </summary>
        public double principalPointX;
        /// <summary>
        /// Y counterpart of principalPointX.
        /// </summary>
        public double principalPointY;
        /// <summary>
        /// The image frame to world frame rotation order
        /// </summary>
        public CameraRotationOrder rotationOrder;
        /// <summary>
        /// Coordinate system of the computed world frame 
        /// </summary>
        public CameraCoordinateSystem coordinateSystem;
    }

    /// <summary>
    /// Optional mapName arguments select the image layer a call works on. The same name must be
    /// passed when later queries should find what an add call created there.
    /// </summary>
    public interface IECognitionApiWrapper
    {
        String Version();

        #region Image Map
        /// <summary>
        /// The image calls differ by source: a file path, an image file plus an attribute file for
        /// a thematic layer, or pixel data already in memory described by MemoryImage.
        /// </summary>
        void AddImage(string imageFilePath, string layerName, string mapName = null);
        void AddThematic(string imageFilePath, string attributeFilePath, string layerName, string mapName = null);
        void AddMemoryImage(MemoryImage memImage, string layerName, string mapName = null);
        #endregion

        #region Image, Camera & Point Cloud Metadata
        /// <summary>
        /// Add a photogrammetry cloud from images
        /// </summary>
        /// <param name="cameraImages">Array of camera image memory data and frame information</param>
        /// <param name="cameraInfo">Base camera information</param>
        /// <param name="layerName">Name of the cloud layer that will be created</param>
        /// <param name="mapName">Name of the image layer that will be created, if not given a default is used</param>
        void AddCameraImage(MemoryCameraImage[] cameraImages, CameraInformation cameraInfo, string layerName, string mapName = null);

        
        /// <summary>
        /// Add a photogrammetry cloud from images
        /// </summary>
        /// <param name="cameraImages">Array of camera image memory data and frame information</param>
        /// <param name="cameraInfo">Base camera information</param>
        /// <param name="layerName">Name of the cloud layer that will be created</param>
        /// <param name="mapName">Name of the image layer that will be created, if not given a default is used</param>
        void AddCameraImage(CameraImage[] cameraImages, CameraInformation cameraInfo, string layerName, string mapName = null);

        /// <summary>
        /// Add a point cloud of the given file type (PCF, ELAS, LAS, E57 or PTS)
        /// The necessary additional metadata are recorded automatically for a PCF file
        /// if not a path to an additional metadata file (PReg for PCF, PGen for ELAS) can be set
        /// </summary>
        /// <param name="pointCloudFilePath">Path of the point cloud file</param>
        /// <param name="layerName">Name of the cloud layer that will be created</param>
        /// <param name="mapName">Name of the image layer that will be created, if not given a default is used</param>
        void AddPointCloud(string pointCloudFilePath, string layerName, string mapName = null);

        /// <summary>
        /// Add a point cloud of the given SDE database
        /// </summary>
        /// <param name="sdeDb">the database containing the clouds that will be added</param>
        /// <param name="pointClouds">the point clouds in the database that will be added</param>
        /// <param name="layerName">Name of the cloud layer that will be created</param>
        /// <param name="mapName">Name of the image layer that will be created, if not given a default is used</param>
        void AddPointCloud(Database sdeDb, ICollection<Cloud> pointClouds, string layerName, string mapName = null);
        /// <summary>
        /// Get the number of classes defined for a point cloud in a project.
        /// This count is only needed to get class specific information, e.g. the class number.
        /// </summary>
        /// <param name="cloudLayerName">Name of the cloud layer that will be queried</param>
        /// <param name="mapName">Name of the image layer that will be queried</param>
        /// <returns>Number of classes defined for the point cloud</returns>
        int GetPointCloudNumberOfClasses(string cloudLayerName, string mapName = null);
        /// <summary>
        /// Get the CUDA driver version installed and the one required by the implementation
        /// </summary>
        /// <param name="cudaDriverVersion">The version number of the installed driver. E.g. 11.0 would be 11000</param>
        /// <param name="requiredCudaDriverVersion">The version number of the required driver. E.g. 11.0 would be 11000</param>
        void GetTFCUDAInfo(out int cudaDriverVersion, out int requiredCudaDriverVersion);

        /// <summary>
        /// Turn the use of CUDA off for the TFC (Terrain Feature Classification) implementation used for Point Cloud classification.
        /// This is useful either for debugging or to restrict the usage for performance reasons.
        /// </summary>
        /// <param name="cpuOnly">true - turn off GPU usage</param>
        void SetTFCPUOnly(bool cpuOnly);
        

        /// <summary>
        /// Get the class id of one point cloud point. The point cloud is referenced by its name and the index of the point.
        /// </summary>
        /// <param name="cloudLayerName">Name of the cloud layer in question</param>
        /// <param name="cloudIndex">Index of the point in the cloud, must be >= 0 and smaller than the cloud size</param>
        /// <param name="mapName">Name of the image layer that will be queried</param>
        /// <returns>class id of the requested cloud point</returns>
        int GetPointCloudClass(string cloudLayerName, int cloudIndex, string mapName =null);

        /// <summary>
        /// Get the handle of a sde cloud object for the classificafion. 
        /// </summary>
        /// <param name="cloudLayerName">Name of the cloud layer in question</param>
        /// <param name="cloudIndex">Index of the point in the cloud, must be >= 0 and smaller than the cloud size</param>
        /// <param name="mapName">Name of the image layer that will be queried</param>
        /// <param name="takeCloudOwnership">If true, the cloud will be removed from destination, and you are reponsible of resource de-allocation. By default false.</param>
        /// <returns>handle of the classification sde cloud </returns>
        Cloud GetPointCloudClassSdeHandle(string cloudLayerName, int cloudIndex, string mapName = null, bool takeCloudOwnership = false);
        #endregion

        #region Project
        /// <summary>
        /// CreateProject takes no extent. CreateProjectSetSize fixes the lower-left coordinate, the
        /// pixel resolution and the size in pixels.
        /// </summary>
        void CreateProject();
        void CreateProjectSetSize(double cooLLX, double cooLLY, double pixelRes, int sizeXInPxl, int sizeYInPxl);
        /// <summary>
        /// Adds another map with its own extent, which later calls address through their mapName
        /// argument.
        /// </summary>
        void AddMapSetSize(string mapName, double cooLLX, double cooLLY, double pixelRes, int sizeXInPxl, int sizeYInPxl);
        /// <summary>
        /// SaveProject takes a target path, while CloseProject takes none and acts on the current
        /// project.
        /// </summary>
        void CloseProject();
        void SaveProject(string projectPath);
        #endregion

        #region RuleSet & Execution
        /// <summary>
        /// The ruleSetProcessId passed to Analyze and AnalyzeAsync names a process in the rule set
        /// loaded here.
        /// </summary>
        void LoadRuleSet(string ruleSetFilePath);
        void ResetRuleSet();
        /// <summary>
        /// Analyze blocks the caller, and sdePause defaults to true. The AnalyzeAsync overloads
        /// return a task instead.
        /// </summary>
        void Analyze(string ruleSetProcessId, bool sdePause = true);
        NetTask AnalyzeAsync(string ruleSetProcessId);
        /// <summary>
        /// This overload adds the name of a rule-set variable, an IProgress&lt;int&gt; and a
        /// CancellationToken. CancelAnalysis stops a run without a token.
        /// </summary>
        NetTask AnalyzeAsync(string ruleSetProcessId, string progressVariableName, IProgress<int> progressCallback, CancellationToken ct);
        void CancelAnalysis();
        #endregion

        #region variables
        /// <summary>
        /// The variable's type is chosen by the method called: there are getters for double, text
        /// and arrays of each, and matching SetRuleSetVariable overloads for the same four shapes.
        /// </summary>
        double GetRuleSetVariable_Double(string variableName);
        string GetRuleSetVariable_Text(string variableName);
        double[] GetRuleSetVariable_ArrayDouble(string variableName);
        string[] GetRuleSetVariable_ArrayText(string variableName);
        void SetRuleSetVariable(string variableName, double value);
        void SetRuleSetVariable(string variableName, double[] values);
        void SetRuleSetVariable(string variableName, string value);
        void SetRuleSetVariable(string variableName, string[] values);
        #endregion

        #region Vector Layers
        /// <summary>
        /// GetVectorLayer opens an existing layer, and CreateVectorLayer makes a new one of a fixed
        /// VectorType. Both return IVectorLayer, whose LayerType decides which wrapper GetVector
        /// returns.
        /// </summary>
        IVectorLayer GetVectorLayer(string layerName, string mapName = null);
        IVectorLayer CreateVectorLayer(string layerName, VectorType type, string mapName = null);
        #endregion

        /// <summary>
        /// Returns a model object bound to modelPath. Its constructor is internal, so this is how
        /// callers outside the assembly obtain one.
        /// </summary>
        PointCloudClassificationModel GetPointCloudClassificationModel(string modelPath);
    }
}
