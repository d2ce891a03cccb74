// Makes the blob containers that the processor expects to exist in its storage, on the Azurite stand-in.
'use strict';
const { BlobServiceClient } = require('@azure/storage-blob');

(async () => {
  const service = BlobServiceClient.fromConnectionString('UseDevelopmentStorage=true');
  for (const name of ['zipfiles', 'programupdates', 'productupdates']) {
    await service.getContainerClient(name).createIfNotExists();
  }
})().catch(e => { console.error(e.message); process.exit(1); });
