/*
 * Stand-in for the Katana arm and its native KNI driver, which can't be had here.
 * It exports the functions that control/NativeMethods.cs declares and simulates one
 * six-motor arm for each call to CLMBase_Create: one encoder count per motor, moves that finish at
 * once, a Cartesian pose that the position read returns, and sensors that read 0. Each
 * command prints one line naming it and its arguments. On the real arm the vendor's KNI
 * library, exporting these functions, takes its place.
 */
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>

#define MOTORS 6

typedef struct {
    int enc[MOTORS];
    double pose[6];
} Arm;

/* Radians to counts for motors 0-4, the maps of KatanaControlNet.RadToEnkoder (motors 1-5 there). */
static const double slope[5] = { 8653.472374803523, -41225.8008507683, -19037.90837445336,
                                 13096.303875175854, 8730.794809269648 };
static const double offset[5] = { -20200, 63976, 50408, -20200, -20200 };

#define SAY(...) (printf("KNI stand-in: " __VA_ARGS__), printf("\n"), fflush(stdout))

static bool angled(short m) { return m >= 0 && m < 5; }
static int counts(short m, double rad) { return (int)(rad * slope[m] + offset[m]); }
static double radians(Arm *a, short m) { return (a->enc[m] - offset[m]) / slope[m]; }

Arm *CLMBase_Create(int port)
{
    SAY("CLMBase_Create(port %d)", port);
    return calloc(1, sizeof(Arm));
}

void CKatana_SetRobotVelocityLimit(Arm *a, short v) { SAY("CKatana_SetRobotVelocityLimit(%d)", v); }
void CKatana_SetRobotAccelerationLimit(Arm *a, short acc) { SAY("CKatana_SetRobotAccelerationLimit(%d)", acc); }
void CLMBase_SetMaximumLinearVelocity(Arm *a, int v) { SAY("CLMBase_SetMaximumLinearVelocity(%d)", v); }
void CKatana_Calibrate(Arm *a) { SAY("CKatana_Calibrate()"); }

void CKatana_OpenGripper(Arm *a, bool wait, int timeout) { SAY("CKatana_OpenGripper(%d, %d)", wait, timeout); }
void CKatana_CloseGripper(Arm *a, bool wait, int timeout) { SAY("CKatana_CloseGripper(%d, %d)", wait, timeout); }

static void move_to(Arm *a, const char *name, double x, double y, double z, double phi, double theta, double psi, bool wait, int timeout)
{
    SAY("%s(%g, %g, %g, %g, %g, %g, %d, %d)", name, x, y, z, phi, theta, psi, wait, timeout);
    double pose[6] = { x, y, z, phi, theta, psi };
    for (int i = 0; i < 6; i++)
        a->pose[i] = pose[i];
}

void CikBase_MoveRobotTo(Arm *a, double x, double y, double z, double phi, double theta, double psi, bool wait, int timeout)
{
    move_to(a, "CikBase_MoveRobotTo", x, y, z, phi, theta, psi, wait, timeout);
}

void CLMBase_MoveRobotLinearTo(Arm *a, double x, double y, double z, double phi, double theta, double psi, bool wait, int timeout)
{
    move_to(a, "CLMBase_MoveRobotLinearTo", x, y, z, phi, theta, psi, wait, timeout);
}

void CKatana_MoveMotorTo(Arm *a, short m, double rad, bool wait, int timeout)
{
    SAY("CKatana_MoveMotorTo(%d, %g, %d, %d)", m, rad, wait, timeout);
    if (angled(m))
        a->enc[m] = counts(m, rad);
}

void CKatana_MoveMotorBy(Arm *a, short m, double rad, bool wait, int timeout)
{
    SAY("CKatana_MoveMotorBy(%d, %g, %d, %d)", m, rad, wait, timeout);
    if (angled(m))
        a->enc[m] = counts(m, radians(a, m) + rad);
}

void CKatana_MoveMotorToEnc(Arm *a, short m, int enc, bool wait, int tolerance, int timeout)
{
    SAY("CKatana_MoveMotorToEnc(%d, %d, %d, %d, %d)", m, enc, wait, tolerance, timeout);
    if (m >= 0 && m < MOTORS)
        a->enc[m] = enc;
}

void CKatana_MoveMotorByEnc(Arm *a, short m, int enc, bool wait, int timeout)
{
    SAY("CKatana_MoveMotorByEnc(%d, %d, %d, %d)", m, enc, wait, timeout);
    if (m >= 0 && m < MOTORS)
        a->enc[m] += enc;
}

void CKatana_MoveMotorInDegrees(Arm *a, int m, double deg, bool wait, int tolerance, int timeout)
{
    SAY("CKatana_MoveMotorInDegrees(%d, %g, %d, %d, %d)", m, deg, wait, tolerance, timeout);
    if (angled(m))
        a->enc[m] = counts(m, deg * 3.14159265358979323846 / 180);
}

short CKatana_getNumberOfMotors(Arm *a) { return MOTORS; }

int CKatana_getMotorEncoders(Arm *a, short m, bool refresh) { return m >= 0 && m < MOTORS ? a->enc[m] : 0; }

void CikBase_getPosition(Arm *a, double *x, double *y, double *z, double *phi, double *theta, double *psi, bool refresh)
{
    *x = a->pose[0]; *y = a->pose[1]; *z = a->pose[2];
    *phi = a->pose[3]; *theta = a->pose[4]; *psi = a->pose[5];
}

short CKatana_getSensorData(Arm *a, int sensor) { return 0; }
