/*
 * Input record for opening the key-input sequence manager: device, sequence source, network and
 * application streams, and a start index defaulting to 0; the output record carries no data.
 */
using DynamicData;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;

namespace IxneNor.CBus.PropertyEditor.Model;

public record NccKeyInputSequenceManagerWindowArgs(
 ValidatableDevice ParentDevice,
 NccKeyInputSequencesDataSource SequencesDataSource,
 IObservable<Network> NetworkObservable,
 IObservable<IChangeSet<CbusObservableApplication>> ApplicationsChangeSet,
 int InitialSelectedIndex = 0);

public record NccKeyInputSequenceManagerWindowOutput;
