/*
 * Reads NMEA sentences from a serial port on the calling thread and passes on only GGA and VTG
 * lines through DataReceived. StartRead opens the port, raises Started and loops until the read
 * flag is cleared or the port closes. Its finally block raises Stopped, and the class's own
 * Stopped handler closes the port; that handler is subscribed in the constructor, so it runs
 * before any handler added later. Reading State also cleans up: if the flag is off but the port is
 * still open, it closes the port and raises Stopped.
 */
using System.IO.Ports;
using System;
using System.Threading;


namespace ZendeTra.GPS
{
   internal class BluetoothSerial
   {
      // Constants.
      private const Parity M_PARITY = Parity.None;
      private const Int32 M_DATABIT = 8;
      private const StopBits M_STOPBIT = StopBits.One;
      // Events.
      internal event GenericHandler Started;
      internal event GenericHandler Stopped;
      internal event DataReceivedHandler DataReceived;
      internal event GpsErrorHandler OnError;
      // Delegates.
      internal delegate void GenericHandler();
      internal delegate void DataReceivedHandler( String sentence );
      // Members.
      private SerialPort mSerialPort;
      /// <summary>
      /// Set to true only where StartRead opens the port. The loop checks it on every pass, so
      /// clearing it ends reading once the current line is done.
      /// </summary>
      private Boolean mReadData; // Flag used to signal the read thread.

      internal BluetoothSerial( String port , Int32 baudRate )
      {
         mSerialPort = new SerialPort( port , baudRate , M_PARITY , M_DATABIT , M_STOPBIT );
         // With this timeout, a ReadLine that waits 10 seconds without a line ending throws
         // TimeoutException. That ends the read through the general catch.
         mSerialPort.ReadTimeout = 10000; // Yes! 10 seconds!
         // Subscribed first, so the port is closed before outside Stopped handlers run.
         this.Stopped += new GenericHandler( this.BluetoothSerial_Stopped );
      }

      internal DeviceState State
      {
         get
         {
            if ( mReadData && mSerialPort.IsOpen )
            {
               return DeviceState.Running;
            }
            else
            {
               if ( mSerialPort.IsOpen )
               {
                  mSerialPort.Close();
                  if ( Stopped != null )
                     Stopped();
               }
               mReadData = false;
               return DeviceState.Stopped;
            }
         }
      }

      internal void StopRead()
      {
         if ( mReadData )
            mReadData = false;
      }
      
      internal void StartRead()
      {
         try
         {
            // If the port is already open, the flag keeps its earlier value, and the loop runs
            // only if it is still set.
            if ( !mSerialPort.IsOpen )
            {
               mSerialPort.Open();
               mReadData = true;
            }

            if ( Started != null )
               Started();

            String data = String.Empty;

            while ( mReadData && mSerialPort.IsOpen )
            {
               // Polls the receive buffer so ReadLine is called only after bytes have arrived;
               // when nothing is buffered, the loop goes straight back to checking the flag.
               if ( mSerialPort.BytesToRead > 0 )
               {
                  data = mSerialPort.ReadLine();
                  // Process this only if the line is either GPGGA or GPVTG.
                  if ( data.StartsWith( "$GPGGA," ) || data.StartsWith( "$GPVTG," ) )
                  {
                     if ( DataReceived != null )
                        DataReceived( data );
                  }
               }
            }
         }
         catch ( ThreadAbortException )
         {
            // Nothing to do. The developer is expected to call the stop method
            // to shut down the thread. If user aborts thread, then we don't need to
            // display an error or anything.
         }
         catch ( Exception e )
         {
            // A failed Open, a read timeout or any other read failure is reported here, and the
            // finally block still raises Stopped.
            if ( OnError != null )
               OnError( e , "Error reading GPS data. Check your COM port settings and try again." );
         }
         finally
         {
            if ( Stopped != null )
               Stopped();
         }
      }

      private void BluetoothSerial_Stopped()
      {
         if ( mSerialPort.IsOpen )
            mSerialPort.Close();
      }
   }
}
