/*
 * Batch driver that reads one target point per line from a text file, solves each with
 * KatanaInversKinematics.Ikine and prints the joint angles in degrees. Any exception from parsing
 * or from Ikine is not caught, so it ends the program.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.IO;

namespace InverseKinematics
{
    class Program
    {
        static void Main(string[] args)
        {
            // Zero point that the solver subtracts from every input point.
            KatanaInversKinematics kik = new KatanaInversKinematics(0.1903076, 0.4941747, 2.349021);

            //open the file for reading
            using (StreamReader sr = new StreamReader("Z:\\_DP\\C#\\_kinectRawData.txt"))
            {
                Matrix<double> xyzAngles;

                string currentLine;
                int counter = 0;
                string[] buffer;
                // currentLine will be null when the StreamReader reaches the end of file
                while ((currentLine = sr.ReadLine()) != null)
                {
                    counter++;
                    buffer = currentLine.Split(' ');
                    xyzAngles = kik.Ikine(Convert.ToDouble(buffer[0]), Convert.ToDouble(buffer[1]), Convert.ToDouble(buffer[2]));
                    // Applies the same joint offsets as KatanaCalc.moveMotorsToPos (α+π, β, γ+π,
                    // π−δ). The default seed (0, π/2, -π/4, -π/4) would print 180, 90, 135, 225.
                    Console.WriteLine("line #{0} {1} {2} {3} {4}", counter,
                                                                            Math.Round(((Math.PI + xyzAngles[0, 0]) * 180 / Math.PI), 4),
                                                                            Math.Round((xyzAngles[0, 1]) * 180 / Math.PI, 4),
                                                                            Math.Round(((xyzAngles[0, 2] + Math.PI) * 180 / Math.PI), 4),
                                                                            Math.Round(((Math.PI - xyzAngles[0, 3]) * 180 / Math.PI), 4));
                }
                sr.Close();
                Console.WriteLine($"There were {counter} lines.");
            }
            Console.ReadLine();
        }
    }
}
