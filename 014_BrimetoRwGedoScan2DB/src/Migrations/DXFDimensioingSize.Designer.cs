using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Enums;
using Brimeto.Rw.GedoScan2.DB.Models;

#nullable disable

namespace Brimeto.Rw.GedoScan2.DB.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20251126135723_DXFDimensioingSize")]
    partial class DXFDimensioingSize
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "9.0.6");

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    b.Property<int>("ClearRouteTrackID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CantMinusTen")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CantPlusTen")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ClearRouteSettingID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CurveRadius")
                        .HasColumnType("INTEGER");    

                    b.Property<bool>("IgnoreTrack")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LineSpeed")
                        .HasColumnType("INTEGER");

                    b.Property<int>("OrderNumber")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("RadiusMinusTen")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("RadiusPlusTen")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Tolerance")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TrackID")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("VerticalRadius")
                        .HasColumnType("INTEGER");

                    b.HasKey("ClearRouteTrackID");

                    b.HasIndex("ClearRouteSettingID");

                    b.ToTable("ClearRouteTrack", (string)null);

                    b.ComplexProperty<Dictionary<string, object>>("LeftRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.LeftRail#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    b.ComplexProperty<Dictionary<string, object>>("RightRail", "Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack.RightRail#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
                {
                    b.Property<long>("DeactivatedRegionID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("EntryID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("EntryType")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(1);

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("DeactivatedRegionID");

                    b.ToTable("DeactivatedRegion", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    b.Property<long>("DeactivatedRegionsPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("DeactivatedRegionID")
                        .HasColumnType("INTEGER");

                    b.HasKey("DeactivatedRegionsPointID");

                    b.HasIndex("DeactivatedRegionID");

                    b.ToTable("DeactivatedRegionsPoint", (string)null);

                    b.ComplexProperty<Dictionary<string, object>>("DbCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint.DbCoordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
                {
                    b.Property<long>("DimensioningAnnotationID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<int>("DimensioningDirection")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsOrthogonal")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Layer")
                        .HasColumnType("TEXT");

                    b.HasKey("DimensioningAnnotationID");

                    b.HasIndex("ExportEntryID");

                    b.ToTable("DimensioningAnnotation", (string)null);

                    b.ComplexProperty<Dictionary<string, object>>("FirstPointCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation.FirstPointCoordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    b.ComplexProperty<Dictionary<string, object>>("SecondPointCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation.SecondPointCoordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });

                    b.ComplexProperty<Dictionary<string, object>>("TextCoordinate", "Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation.TextCoordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");

                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.Property<long>("ExportEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<long>("SettingsID")
                        .HasColumnType("INTEGER");

                    b.HasKey("ExportEntryID");

                    b.HasIndex("ExportGroupID");

                    b.HasIndex("ProfileEntryID");

                    b.ToTable("ExportEntry", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", b =>
                {
                    b.Property<long>("ExportGroupID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<long>("SettingsID")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.HasKey("ExportGroupID");

                    b.ToTable("ExportGroup", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", b =>
                {
                    b.Property<long>("PolyLineAnnotationID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ExportEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Layer")
                        .HasColumnType("TEXT");

                    b.HasKey("PolyLineAnnotationID");

                    b.HasIndex("ExportEntryID");

                    b.ToTable("PolyLineAnnotation", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint", b =>
                {
                    b.Property<long>("PolyLineAnnotationPointID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<double>("Bulge")
                        .HasColumnType("REAL");

                    b.Property<long>("PolyLineAnnotationID")
                        .HasColumnType("INTEGER");

                    b.HasKey("PolyLineAnnotationPointID");

                    b.HasIndex("PolyLineAnnotationID");

                    b.ToTable("PolyLineAnnotationPoint", (string)null);

                    b.ComplexProperty<Dictionary<string, object>>("Coordinate", "Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint.Coordinate#DBCoordinate2D", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<double>("X")
                                .HasColumnType("REAL");


                            b1.Property<double>("Y")
                                .HasColumnType("REAL");
                        });
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    b.Property<long>("ProfileEntryID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<long>("ProfileGroupID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SectionFile")
                        .HasColumnType("TEXT");

                    b.Property<long>("SectionMetaDataID")
                        .HasColumnType("INTEGER");

                    b.HasKey("ProfileEntryID");

                    b.HasIndex("ProfileGroupID");

                    b.ToTable("ProfileEntry", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
                {
                    b.Property<long>("ProfileGroupID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsStandard")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("ProfileGroupID");

                    b.ToTable("ProfileGroup", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
                {
                    b.Property<long>("SectionMetaDataID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<long>("ProfileEntryID")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Track")
                        .HasColumnType("TEXT");

                    b.HasKey("SectionMetaDataID");

                    b.HasIndex("ProfileEntryID")
                        .IsUnique();

                    b.ToTable("SectionMetaData", (string)null);

                    b.ComplexProperty<Dictionary<string, object>>("DbStation", "Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData.DbStation#DBStation", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<bool>("IsOverLength")
                                .HasColumnType("INTEGER");

                            b1.Property<double>("Station")
                                .HasColumnType("REAL");
                        });
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.Setting", b =>
                {
                    b.Property<long>("SettingID")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("SettingID");

                    b.ToTable((string)null);

                    b.UseTpcMappingStrategy();
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ElroNorSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<string>("Code")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<string>("Comment")
                        .HasMaxLength(256)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Date")
                        .HasColumnType("TEXT");

                    b.Property<string>("Issuer")
                        .HasMaxLength(5)
                        .HasColumnType("TEXT");

                    b.Property<int?>("RouteID")
                        .HasMaxLength(3)
                        .HasColumnType("INTEGER");

                    b.Property<int?>("Section")
                        .HasMaxLength(3)
                        .HasColumnType("INTEGER");

                    b.Property<int?>("TrackNumber")
                        .HasMaxLength(3)
                        .HasColumnType("INTEGER");

                    b.ToTable("ElroNorSetting", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<string>("CaptureMethod")
                        .HasColumnType("TEXT");

                    b.Property<string>("CustomerID")
                        .HasColumnType("TEXT");

                    b.Property<double>("Distance")
                        .HasColumnType("REAL");

                    b.Property<string>("DistanceBase")
                        .HasColumnType("TEXT");

                    b.Property<string>("EngineersLineReference")
                        .HasColumnType("TEXT");

                    b.Property<string>("FileExtension")
                        .HasColumnType("TEXT");

                    b.Property<string>("Keywords")
                        .HasColumnType("TEXT");

                    b.Property<double>("Latitude")
                        .HasColumnType("REAL");

                    b.Property<double>("Longitude")
                        .HasColumnType("REAL");

                    b.Property<DateTime>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("StructureCategory")
                        .HasColumnType("TEXT");

                    b.Property<string>("StructureSubCategory")
                        .HasColumnType("TEXT");

                    b.Property<string>("SystemKeyID")
                        .HasColumnType("TEXT");

                    b.Property<string>("TrackStructureID")
                        .HasColumnType("TEXT");

                    b.Property<string>("UniqueSystemID")
                        .HasColumnType("TEXT");

                    b.ToTable("ClearRouteSetting", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DxfSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<double>("AngularDistance")
                        .HasColumnType("REAL");

                    b.Property<bool>("ApplyHorizontalDimensioning")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ApplyNextPointDimensioning")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ApplyPerpendicularDimensioning")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ApplyRadialDimensioning")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ApplyVerticalDimensioning")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BatchExportHorizontalOffset")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(15);

                    b.Property<int>("BatchExportMaxColumns")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(5);

                    b.Property<int>("BatchExportVerticalOffset")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(15);

                    b.Property<string>("ClearanceFile")
                        .HasColumnType("TEXT");

                    b.Property<int>("ClearanceType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CoordinateSystem")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Customer")
                        .HasColumnType("TEXT");

                    b.Property<int>("DimensioningArrowSize")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DimensioningTextSize")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DynamicClearanceFile")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ExportScanPoints")
                        .HasColumnType("INTEGER");

                    b.Property<double>("HorizontalDistance")
                        .HasColumnType("REAL");

                    b.Property<DateTime?>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<double>("PerpendicularDistance")
                        .HasColumnType("REAL");

                    b.Property<string>("Project")
                        .HasColumnType("TEXT");

                    b.Property<double>("ReferenceLevel")
                        .HasColumnType("REAL");

                    b.Property<string>("TemplateFile")
                        .HasColumnType("TEXT");

                    b.Property<double>("VerticalDistance")
                        .HasColumnType("REAL");

                    b.ToTable("DxfSetting", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.WinLueSetting", b =>
                {
                    b.HasBaseType("Brimeto.Rw.GedoScan2.DB.Models.Setting");

                    b.Property<string>("Area")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<int>("Bottleneck")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("CaptureDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("ClearanceFile")
                        .HasColumnType("TEXT");

                    b.Property<string>("DBRouteName")
                        .HasMaxLength(4)
                        .HasColumnType("TEXT");

                    b.Property<int>("Database")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DirectionSign")
                        .HasColumnType("INTEGER");

                    b.Property<double>("DistanceToStartNode")
                        .HasColumnType("REAL");

                    b.Property<string>("ESTPL")
                        .HasMaxLength(10)
                        .HasColumnType("TEXT");

                    b.Property<string>("Editor")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("EndNodeDescription")
                        .HasMaxLength(5)
                        .HasColumnType("TEXT");

                    b.Property<string>("EndNodeShort")
                        .HasMaxLength(5)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("MeasurementDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Object")
                        .HasColumnType("TEXT");

                    b.Property<string>("Order")
                        .HasMaxLength(8)
                        .HasColumnType("TEXT");

                    b.Property<string>("ProfileNumber")
                        .HasMaxLength(4)
                        .HasColumnType("TEXT");

                    b.Property<string>("RBPD")
                        .HasMaxLength(8)
                        .HasColumnType("TEXT");

                    b.Property<string>("StartNodeDescription")
                        .HasMaxLength(5)
                        .HasColumnType("TEXT");

                    b.Property<string>("StartNodeShort")
                        .HasMaxLength(5)
                        .HasColumnType("TEXT");

                    b.Property<string>("Track")
                        .HasColumnType("TEXT");

                    b.Property<string>("TrackNumber")
                        .HasMaxLength(4)
                        .HasColumnType("TEXT");

                    b.Property<string>("TrackNumberCargo")
                        .HasMaxLength(25)
                        .HasColumnType("TEXT");

                    b.ToTable("WinLueSetting", (string)null);
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteTrack", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", "ClearRouteSetting")
                        .WithMany("Tracks")
                        .HasForeignKey("ClearRouteSettingID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ClearRouteSetting");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegionsPoint", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", "DeactivatedRegion")
                        .WithMany("DeactivatedRegionsPoints")
                        .HasForeignKey("DeactivatedRegionID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DeactivatedRegion");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DimensioningAnnotation", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                        .WithMany("DimensioningAnnotations")
                        .HasForeignKey("ExportEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ExportEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", "ExportGroup")
                        .WithMany("ExportEntries")
                        .HasForeignKey("ExportGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                        .WithMany()
                        .HasForeignKey("ProfileEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ExportGroup");

                    b.Navigation("ProfileEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", "ExportEntry")
                        .WithMany("PolyLineAnnotations")
                        .HasForeignKey("ExportEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ExportEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotationPoint", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", "PolyLineAnnotation")
                        .WithMany("PolyLineAnnotationPointPoints")
                        .HasForeignKey("PolyLineAnnotationID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PolyLineAnnotation");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", "ProfileGroup")
                        .WithMany("ProfileEntries")
                        .HasForeignKey("ProfileGroupID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileGroup");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", b =>
                {
                    b.HasOne("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", "ProfileEntry")
                        .WithOne("SectionMetaData")
                        .HasForeignKey("Brimeto.Rw.GedoScan2.DB.Models.SectionMetaData", "ProfileEntryID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ProfileEntry");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.DeactivatedRegion", b =>
                {
                    b.Navigation("DeactivatedRegionsPoints");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportEntry", b =>
                {
                    b.Navigation("DimensioningAnnotations");

                    b.Navigation("PolyLineAnnotations");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ExportGroup", b =>
                {
                    b.Navigation("ExportEntries");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.PolyLineAnnotation", b =>
                {
                    b.Navigation("PolyLineAnnotationPointPoints");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileEntry", b =>
                {
                    b.Navigation("SectionMetaData");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ProfileGroup", b =>
                {
                    b.Navigation("ProfileEntries");
                });

            modelBuilder.Entity("Brimeto.Rw.GedoScan2.DB.Models.ClearRouteSetting", b =>
                {
                    b.Navigation("Tracks");
                });
#pragma warning restore 612, 618
        }
    }
}
