# Coordinate-system database of the geodetic library (plain form): one record a line.
# System;Zone;Record;EPSG;Datum;DatumType;Ellipsoid;a;1/f;dx;dy;dz;rx;ry;rz;ppm;Geoid;N;lat0;lon0;k0;FE;FN
# Datum shifts to WGS84: position-vector Helmert, metres, arc seconds, ppm. Geoid undulation N in metres.
UTM WGS84;Zone 31N;WGS 84 / UTM zone 31N;32631;WGS 84;WGS84;WGS 84;6378137;298.257223563;0;0;0;0;0;0;0;Ellipsoid;0;0;3;0.9996;500000;0
UTM WGS84;Zone 32N;WGS 84 / UTM zone 32N;32632;WGS 84;WGS84;WGS 84;6378137;298.257223563;0;0;0;0;0;0;0;Ellipsoid;0;0;9;0.9996;500000;0
UTM WGS84;Zone 33N;WGS 84 / UTM zone 33N;32633;WGS 84;WGS84;WGS 84;6378137;298.257223563;0;0;0;0;0;0;0;Ellipsoid;0;0;15;0.9996;500000;0
UTM ETRS89;Zone 32N;ETRS89 / UTM zone 32N;25832;ETRS89;ThreeP;GRS 1980;6378137;298.257222101;0;0;0;0;0;0;0;Ellipsoid;0;0;9;0.9996;500000;0
UTM ETRS89;Zone 33N;ETRS89 / UTM zone 33N;25833;ETRS89;ThreeP;GRS 1980;6378137;298.257222101;0;0;0;0;0;0;0;Ellipsoid;0;0;15;0.9996;500000;0
Gauss-Krueger DHDN;Zone 3;DHDN / 3-degree Gauss-Kruger zone 3;31467;DHDN;SevenP;Bessel 1841;6377397.155;299.1528128;598.1;73.7;418.2;0.202;0.045;-2.455;6.7;Ellipsoid;0;0;9;1;3500000;0
Gauss-Krueger DHDN;Zone 4;DHDN / 3-degree Gauss-Kruger zone 4;31468;DHDN;SevenP;Bessel 1841;6377397.155;299.1528128;598.1;73.7;418.2;0.202;0.045;-2.455;6.7;Ellipsoid;0;0;12;1;4500000;0
British National Grid;Great Britain;OSGB36 / British National Grid;27700;OSGB36;SevenP;Airy 1830;6377563.396;299.3249646;446.448;-125.157;542.06;0.15;0.247;0.842;-20.489;Ellipsoid;0;49;-2;0.9996012717;400000;-100000
